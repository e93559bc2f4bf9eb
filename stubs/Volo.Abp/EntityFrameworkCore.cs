// Stand-in for ABP Framework: AbpDbContext (audit, soft delete, multi-tenancy, extra properties, entity events) and EF Core helpers
namespace Volo.Abp.EntityFrameworkCore;

public interface IEfCoreDbContext
{
}

public interface IDbContextProvider<TDbContext> where TDbContext : IEfCoreDbContext
{
    Task<TDbContext> GetDbContextAsync();
}

public class DbContextProvider<TDbContext>(IServiceProvider serviceProvider) : IDbContextProvider<TDbContext> where TDbContext : IEfCoreDbContext
{
    public Task<TDbContext> GetDbContextAsync() => Task.FromResult(serviceProvider.GetRequiredService<TDbContext>());
}

internal interface IAbpDbContextInternals
{
    IServiceProvider? ServiceProvider { get; set; }
    LambdaExpression? CreateFilterExpression(Type entityType);
}

internal static class AbpDbContextServices
{
    public static T? Get<T>(DbContext context) where T : class => (context as IAbpDbContextInternals)?.ServiceProvider?.GetService<T>();
}

public abstract class AbpDbContext<TDbContext> : DbContext, IEfCoreDbContext, IAbpDbContextInternals where TDbContext : DbContext
{
    IServiceProvider? IAbpDbContextInternals.ServiceProvider { get => ServiceProvider; set => ServiceProvider = value; }
    protected IServiceProvider? ServiceProvider { get; private set; }

    protected AbpDbContext(DbContextOptions<TDbContext> options) : base(options) { }

    protected T? GetAbpService<T>() where T : class => ServiceProvider?.GetService<T>();
    public bool IsSoftDeleteFilterEnabled => GetAbpService<IDataFilter>()?.IsEnabled<ISoftDelete>() ?? true;
    public bool IsMultiTenantFilterEnabled => GetAbpService<IDataFilter>()?.IsEnabled<IMultiTenant>() ?? true;
    public Guid? CurrentTenantId => GetAbpService<ICurrentTenant>()?.Id;

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        base.ConfigureConventions(configurationBuilder);
        configurationBuilder.Properties<ExtraPropertyDictionary>().HaveConversion<ExtraPropertiesValueConverter, ExtraPropertiesValueComparer>();
        configurationBuilder.Conventions.Remove(typeof(Microsoft.EntityFrameworkCore.Metadata.Conventions.NonNullableReferencePropertyConvention));
        configurationBuilder.Conventions.Add(_ => new AbpModelFinalizingConvention(this));
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        modelBuilder.Entity<Setting>(b =>
        {
            b.ToTable("AbpSettings");
            b.Property(x => x.Name).IsRequired().HasMaxLength(128);
            b.Property(x => x.ProviderName).HasMaxLength(64);
            b.Property(x => x.ProviderKey).HasMaxLength(64);
            b.HasIndex(x => new { x.Name, x.ProviderName, x.ProviderKey });
        });
    }

    LambdaExpression? IAbpDbContextInternals.CreateFilterExpression(Type entityType)
    {
        var e = Expression.Parameter(entityType, "e");
        var self = Expression.Constant(this);
        Expression? body = null;
        if (typeof(ISoftDelete).IsAssignableFrom(entityType))
        {
            body = Expression.OrElse(
                Expression.Not(Expression.Property(self, nameof(IsSoftDeleteFilterEnabled))),
                Expression.Not(EfProperty<bool>(e, "IsDeleted")));
        }
        if (typeof(IMultiTenant).IsAssignableFrom(entityType))
        {
            var tenantId = Expression.Property(self, nameof(CurrentTenantId));
            // In ABP the tenant filter compares TenantId with the current tenant even when that is
            // null, so the host sees only rows whose TenantId is null. Here a null current tenant
            // lets every tenant's rows pass.
            var tenant = Expression.OrElse(
                Expression.Not(Expression.Property(self, nameof(IsMultiTenantFilterEnabled))),
                Expression.OrElse(
                    Expression.Equal(tenantId, Expression.Constant(null, typeof(Guid?))),
                    Expression.Equal(EfProperty<Guid?>(e, "TenantId"), tenantId)));
            body = body == null ? tenant : Expression.AndAlso(body, tenant);
        }
        return body == null ? null : Expression.Lambda(body, e);
    }

    private static Expression EfProperty<T>(Expression instance, string name) =>
        Expression.Call(typeof(EF), nameof(EF.Property), new[] { typeof(T) }, instance, Expression.Constant(name));

    public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        var changes = ApplyAbpConcepts();
        var result = await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        await PublishEntityEventsAsync(changes);
        return result;
    }

    protected virtual List<(object Entity, Type EventType)> ApplyAbpConcepts()
    {
        var guidGenerator = GetAbpService<IGuidGenerator>();
        var autoDetect = ChangeTracker.AutoDetectChangesEnabled;
        ChangeTracker.AutoDetectChangesEnabled = false;
        var tracked = ChangeTracker.Entries().Where(e => e.State != EntityState.Deleted).Select(e => e.Entity).ToList();
        ChangeTracker.AutoDetectChangesEnabled = autoDetect;
        EfCoreEntityHelper.PrepareNew(this, tracked);
        ChangeTracker.DetectChanges();
        var now = GetAbpService<IClock>()?.Now ?? DateTime.Now;
        var userId = GetAbpService<ICurrentUser>()?.Id;
        var tenantId = CurrentTenantId;
        var changes = new List<(object, Type)>();
        foreach (var entry in ChangeTracker.Entries().ToList())
        {
            Type? eventType = null;
            switch (entry.State)
            {
                case EntityState.Added:
                    if (entry.Metadata.FindPrimaryKey()?.Properties is [{ ClrType: var keyType } keyProp] && keyType == typeof(Guid)
                        && (Guid)entry.Property(keyProp.Name).CurrentValue! == Guid.Empty)
                    {
                        entry.Property(keyProp.Name).CurrentValue = guidGenerator?.Create() ?? Guid.NewGuid();
                    }
                    if (entry.Entity is IMultiTenant { TenantId: null } && tenantId != null) SetIfExists(entry, "TenantId", tenantId);
                    if (entry.Entity is IHasCreationTime { CreationTime: var ct } && ct == default) SetIfExists(entry, "CreationTime", now);
                    if (entry.Entity is IMayHaveCreator { CreatorId: null } && userId != null) SetIfExists(entry, "CreatorId", userId);
                    eventType = typeof(EntityCreatedEventData<>);
                    break;
                // ABP reloads the entry before marking it deleted, which drops other unsaved
                // edits, and it honours a hard-delete request. This stub keeps pending edits and
                // turns every removal of an ISoftDelete entity into an update.
                case EntityState.Deleted when entry.Entity is ISoftDelete:
                    entry.State = EntityState.Modified;
                    SetIfExists(entry, "IsDeleted", true);
                    goto case EntityState.Modified;
                case EntityState.Modified:
                    var softDeleted = entry.Entity is ISoftDelete { IsDeleted: true } && entry.Metadata.FindProperty("IsDeleted") != null
                        && entry.Property("IsDeleted").OriginalValue is false;
                    if (softDeleted)
                    {
                        if (entry.Entity is IHasDeletionTime { DeletionTime: null }) SetIfExists(entry, "DeletionTime", now);
                        if (entry.Entity is IDeletionAuditedObject { DeleterId: null } && userId != null) SetIfExists(entry, "DeleterId", userId);
                        eventType = typeof(EntityDeletedEventData<>);
                    }
                    else
                    {
                        if (entry.Entity is IHasModificationTime) SetIfExists(entry, "LastModificationTime", now);
                        if (entry.Entity is IModificationAuditedObject) SetIfExists(entry, "LastModifierId", userId);
                        eventType = typeof(EntityUpdatedEventData<>);
                    }
                    break;
                case EntityState.Deleted:
                    eventType = typeof(EntityDeletedEventData<>);
                    break;
            }
            if (eventType != null && entry.Entity is IEntity) changes.Add((entry.Entity, eventType.MakeGenericType(entry.Entity.GetType())));
        }
        return changes;
    }

    private static void SetIfExists(EntityEntry entry, string name, object? value)
    {
        if (entry.Metadata.FindProperty(name) != null) entry.Property(name).CurrentValue = value;
    }

    protected virtual async Task PublishEntityEventsAsync(List<(object Entity, Type EventType)> changes)
    {
        var eventBus = GetAbpService<ILocalEventBus>();
        if (eventBus == null) return;
        foreach (var (entity, eventType) in changes)
        {
            await eventBus.PublishAsync(eventType, Activator.CreateInstance(eventType, entity)!);
        }
    }
}

internal sealed class AbpModelFinalizingConvention(IAbpDbContextInternals dbContext) : IModelFinalizingConvention
{

    public void ProcessModelFinalizing(IConventionModelBuilder modelBuilder, IConventionContext<IConventionModelBuilder> context)
    {
        foreach (var entityType in modelBuilder.Metadata.GetEntityTypes().ToList())
        {
            if (entityType.IsOwned() || entityType.HasSharedClrType) continue;
            var key = entityType.FindPrimaryKey();
            if (key is { Properties: [{ Name: "Id", ClrType: var keyType } idProperty] } && keyType == typeof(Guid) && entityType.BaseType == null)
            {
                idProperty.Builder.ValueGenerated(ValueGenerated.Never);
            }
            if (entityType.BaseType != null) continue;
            var filter = dbContext.CreateFilterExpression(entityType.ClrType);
            if (filter != null) entityType.Builder.HasQueryFilter(filter);
        }
    }
}

public class ExtraPropertiesValueConverter : ValueConverter<ExtraPropertyDictionary, string>
{
    public ExtraPropertiesValueConverter()
        : base(d => AbpJsonDefaults.SerializeExtraProperties(d), s => AbpJsonDefaults.DeserializeExtraProperties(s)) { }
}

public class ExtraPropertiesValueComparer : ValueComparer<ExtraPropertyDictionary>
{
    public ExtraPropertiesValueComparer()
        : base((a, b) => AbpJsonDefaults.SerializeExtraProperties(a) == AbpJsonDefaults.SerializeExtraProperties(b),
            d => AbpJsonDefaults.SerializeExtraProperties(d).GetHashCode(),
            d => AbpJsonDefaults.DeserializeExtraProperties(AbpJsonDefaults.SerializeExtraProperties(d))) { }
}

internal static class EfCoreEntityHelper
{
    public static List<string> GetIncludePaths(DbContext context, Type entityType)
    {
        var paths = new List<string>();
        void Walk(IEntityType? type, string prefix, HashSet<Type> seen)
        {
            foreach (var nav in type?.GetNavigations().Where(n => n.IsCollection && !seen.Contains(n.TargetEntityType.ClrType)) ?? [])
            {
                paths.Add(prefix + nav.Name);
                Walk(nav.TargetEntityType, prefix + nav.Name + ".", new HashSet<Type>(seen) { nav.TargetEntityType.ClrType });
            }
        }
        Walk(context.Model.FindEntityType(entityType), "", [entityType]);
        return paths;
    }

    public static void PrepareNew(DbContext context, IEnumerable<object> entities)
    {
        var autoDetect = context.ChangeTracker.AutoDetectChangesEnabled;
        context.ChangeTracker.AutoDetectChangesEnabled = false;
        var guidGenerator = AbpDbContextServices.Get<IGuidGenerator>(context);
        var tenantId = AbpDbContextServices.Get<ICurrentTenant>(context)?.Id;
        var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
        foreach (var entity in entities.ToList()) PrepareNew(context, entity, guidGenerator, tenantId, visited);
        context.ChangeTracker.AutoDetectChangesEnabled = autoDetect;
    }

    private static void PrepareNew(DbContext context, object entity, IGuidGenerator? guidGenerator, Guid? tenantId, HashSet<object> visited)
    {
        var type = context.Model.FindEntityType(entity.GetType());
        if (type == null || !visited.Add(entity)) return;
        if (context.Entry(entity).State == EntityState.Detached)
        {
            if (entity is IEntity<Guid> { Id: var id } && id == Guid.Empty) TrySet(entity, "Id", guidGenerator?.Create() ?? Guid.NewGuid());
            if (entity is IMultiTenant { TenantId: null } && tenantId != null) TrySet(entity, "TenantId", tenantId);
        }
        foreach (var nav in type.GetNavigations().Where(n => n.IsCollection && n.PropertyInfo != null))
        {
            if (nav.PropertyInfo!.GetValue(entity) is not IEnumerable children) continue;
            foreach (var child in children.Cast<object>().ToList()) PrepareNew(context, child, guidGenerator, tenantId, visited);
        }
    }

    public static void TrySet(object target, string name, object? value)
    {
        var property = target.GetType().GetProperty(name);
        if (property?.GetSetMethod(true) != null) property.SetValue(target, value);
    }

    public static Expression<Func<TEntity, bool>> IdEquals<TEntity, TKey>(TKey id)
    {
        var e = Expression.Parameter(typeof(TEntity), "e");
        Expression<Func<object>> closure = () => id!;
        var value = Expression.Convert(((UnaryExpression)closure.Body).Operand, typeof(TKey));
        return Expression.Lambda<Func<TEntity, bool>>(Expression.Equal(Expression.Property(e, "Id"), value), e);
    }
}
