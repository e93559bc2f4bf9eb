// Stand-in for ABP Framework: AbpDbContext (audit, soft delete, multi-tenancy, extra properties, entity events), EF Core repositories
using System.Collections;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Auditing;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.EventBus.Local;
using Volo.Abp.Guids;
using Volo.Abp.Linq;
using Volo.Abp.MultiTenancy;
using Volo.Abp.SettingManagement;
using Volo.Abp.Timing;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Volo.Abp.EntityFrameworkCore
{
    public interface IEfCoreDbContext
    {
        DbSet<TEntity> Set<TEntity>() where TEntity : class;
        Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    }

    public interface IDbContextProvider<TDbContext> where TDbContext : IEfCoreDbContext
    {
        Task<TDbContext> GetDbContextAsync();
    }

    public class DbContextProvider<TDbContext> : IDbContextProvider<TDbContext> where TDbContext : IEfCoreDbContext
    {
        private readonly IServiceProvider _serviceProvider;
        public DbContextProvider(IServiceProvider serviceProvider) => _serviceProvider = serviceProvider;
        public Task<TDbContext> GetDbContextAsync() => Task.FromResult(_serviceProvider.GetRequiredService<TDbContext>());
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
                    Expression.Not(EfProperty<bool>(e, nameof(ISoftDelete.IsDeleted))));
            }
            if (typeof(IMultiTenant).IsAssignableFrom(entityType))
            {
                var tenantId = Expression.Property(self, nameof(CurrentTenantId));
                var tenant = Expression.OrElse(
                    Expression.Not(Expression.Property(self, nameof(IsMultiTenantFilterEnabled))),
                    Expression.OrElse(
                        Expression.Equal(tenantId, Expression.Constant(null, typeof(Guid?))),
                        Expression.Equal(EfProperty<Guid?>(e, nameof(IMultiTenant.TenantId)), tenantId)));
                body = body == null ? tenant : Expression.AndAlso(body, tenant);
            }
            return body == null ? null : Expression.Lambda(body, e);
        }

        private static Expression EfProperty<T>(Expression instance, string name) =>
            Expression.Call(typeof(EF), nameof(EF.Property), new[] { typeof(T) }, instance, Expression.Constant(name));

        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            var changes = ApplyAbpConcepts();
            var result = base.SaveChanges(acceptAllChangesOnSuccess);
            PublishEntityEventsAsync(changes).GetAwaiter().GetResult();
            return result;
        }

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
            EfCoreEntityHelper.AssignIdsToNewChildren(this, guidGenerator);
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
                        if (entry.Entity is IMultiTenant { TenantId: null } && tenantId != null) SetIfExists(entry, nameof(IMultiTenant.TenantId), tenantId);
                        if (entry.Entity is IHasCreationTime { CreationTime: var ct } && ct == default) SetIfExists(entry, nameof(IHasCreationTime.CreationTime), now);
                        if (entry.Entity is IMayHaveCreator { CreatorId: null } && userId != null) SetIfExists(entry, nameof(IMayHaveCreator.CreatorId), userId);
                        eventType = typeof(EntityCreatedEventData<>);
                        break;
                    case EntityState.Deleted when entry.Entity is ISoftDelete:
                        entry.State = EntityState.Modified;
                        SetIfExists(entry, nameof(ISoftDelete.IsDeleted), true);
                        goto case EntityState.Modified;
                    case EntityState.Modified:
                        var softDeleted = entry.Entity is ISoftDelete { IsDeleted: true } && entry.Metadata.FindProperty(nameof(ISoftDelete.IsDeleted)) != null
                            && entry.Property(nameof(ISoftDelete.IsDeleted)).OriginalValue is false;
                        if (softDeleted)
                        {
                            if (entry.Entity is IHasDeletionTime { DeletionTime: null }) SetIfExists(entry, nameof(IHasDeletionTime.DeletionTime), now);
                            if (entry.Entity is IDeletionAuditedObject { DeleterId: null } && userId != null) SetIfExists(entry, nameof(IDeletionAuditedObject.DeleterId), userId);
                            eventType = typeof(EntityDeletedEventData<>);
                        }
                        else
                        {
                            if (entry.Entity is IHasModificationTime) SetIfExists(entry, nameof(IHasModificationTime.LastModificationTime), now);
                            if (entry.Entity is IModificationAuditedObject) SetIfExists(entry, nameof(IModificationAuditedObject.LastModifierId), userId);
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

    internal sealed class AbpModelFinalizingConvention : IModelFinalizingConvention
    {
        private readonly IAbpDbContextInternals _context;
        public AbpModelFinalizingConvention(IAbpDbContextInternals context) => _context = context;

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
                var filter = _context.CreateFilterExpression(entityType.ClrType);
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
        private static readonly ConcurrentDictionary<(IModel, Type), string[]> IncludePaths = new();

        public static string[] GetIncludePaths(DbContext context, Type entityType) =>
            IncludePaths.GetOrAdd((context.Model, entityType), key =>
            {
                var paths = new List<string>();
                void Walk(IEntityType type, string prefix, HashSet<Type> seen, int depth)
                {
                    if (depth > 4) return;
                    foreach (var nav in type.GetNavigations().Where(n => n.IsCollection).Cast<INavigationBase>().Concat(type.GetSkipNavigations().Where(n => n.IsCollection)))
                    {
                        var target = nav.TargetEntityType;
                        if (seen.Contains(target.ClrType)) continue;
                        var path = prefix + nav.Name;
                        paths.Add(path);
                        Walk(target, path + ".", new HashSet<Type>(seen) { target.ClrType }, depth + 1);
                    }
                }
                var root = key.Item1.FindEntityType(key.Item2);
                if (root != null) Walk(root, "", new HashSet<Type> { key.Item2 }, 0);
                return paths.ToArray();
            });

        public static void AssignIds(DbContext context, object entity, IGuidGenerator? guidGenerator, HashSet<object>? visited = null)
        {
            visited ??= new HashSet<object>(ReferenceEqualityComparer.Instance);
            if (!visited.Add(entity)) return;
            var type = context.Model.FindEntityType(entity.GetType());
            if (type == null) return;
            if (entity is IEntity<Guid> { Id: var id } && id == Guid.Empty)
            {
                entity.GetType().GetProperty("Id")?.SetValue(entity, guidGenerator?.Create() ?? Guid.NewGuid());
            }
            foreach (var nav in type.GetNavigations().Where(n => n.IsCollection && n.PropertyInfo != null))
            {
                if (nav.PropertyInfo!.GetValue(entity) is IEnumerable children)
                {
                    foreach (var child in children.Cast<object>().ToList())
                    {
                        if (context.Entry(child).State == EntityState.Detached) AssignIds(context, child, guidGenerator, visited);
                    }
                }
            }
        }

        public static void AssignIdsToNewChildren(DbContext context, IGuidGenerator? guidGenerator)
        {
            var autoDetect = context.ChangeTracker.AutoDetectChangesEnabled;
            context.ChangeTracker.AutoDetectChangesEnabled = false;
            try
            {
                var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
                foreach (var entry in context.ChangeTracker.Entries().Where(e => e.State != EntityState.Deleted).ToList())
                {
                    foreach (var nav in entry.Metadata.GetNavigations().Where(n => n.IsCollection && n.PropertyInfo != null))
                    {
                        if (nav.PropertyInfo!.GetValue(entry.Entity) is not IEnumerable children) continue;
                        foreach (var child in children.Cast<object>().ToList())
                        {
                            if (context.Entry(child).State == EntityState.Detached) AssignIds(context, child, guidGenerator, visited);
                        }
                    }
                }
            }
            finally
            {
                context.ChangeTracker.AutoDetectChangesEnabled = autoDetect;
            }
        }

        public static Expression<Func<TEntity, bool>> IdEquals<TEntity, TKey>(TKey id)
        {
            var e = Expression.Parameter(typeof(TEntity), "e");
            Expression<Func<object>> closure = () => id!;
            var value = Expression.Convert(((UnaryExpression)closure.Body).Operand, typeof(TKey));
            return Expression.Lambda<Func<TEntity, bool>>(Expression.Equal(Expression.Property(e, "Id"), value), e);
        }
    }
}

namespace Volo.Abp.Domain.Repositories.EntityFrameworkCore
{
    public class EfCoreRepository<TDbContext, TEntity> : IRepository<TEntity>
        where TDbContext : IEfCoreDbContext
        where TEntity : class, IEntity
    {
        private readonly IDbContextProvider<TDbContext> _dbContextProvider;

        public EfCoreRepository(IDbContextProvider<TDbContext> dbContextProvider) => _dbContextProvider = dbContextProvider;

        public virtual Task<TDbContext> GetDbContextAsync() => _dbContextProvider.GetDbContextAsync();
        protected async Task<DbContext> GetEfContextAsync() => (DbContext)(object)(await GetDbContextAsync())!;
        public IAsyncQueryableExecuter AsyncExecuter { get; } = new AsyncQueryableExecuter();

        protected virtual CancellationToken GetCancellationToken(CancellationToken preferredValue = default) => preferredValue;

        public virtual async Task<DbSet<TEntity>> GetDbSetAsync() => (await GetEfContextAsync()).Set<TEntity>();
        public virtual async Task<IQueryable<TEntity>> GetQueryableAsync() => await GetDbSetAsync();

        public virtual async Task<IQueryable<TEntity>> WithDetailsAsync()
        {
            var context = await GetEfContextAsync();
            IQueryable<TEntity> query = await GetQueryableAsync();
            foreach (var path in EfCoreEntityHelper.GetIncludePaths(context, typeof(TEntity))) query = query.Include(path);
            return query;
        }

        public virtual async Task<IQueryable<TEntity>> WithDetailsAsync(params Expression<Func<TEntity, object>>[] propertySelectors)
        {
            IQueryable<TEntity> query = await GetQueryableAsync();
            foreach (var selector in propertySelectors) query = query.Include(selector);
            return query;
        }

        protected async Task<IQueryable<TEntity>> GetQueryAsync(bool includeDetails) => includeDetails ? await WithDetailsAsync() : await GetQueryableAsync();

        public virtual async Task<List<TEntity>> GetListAsync(bool includeDetails = false, CancellationToken cancellationToken = default) =>
            await (await GetQueryAsync(includeDetails)).ToListAsync(cancellationToken);

        public virtual async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false, CancellationToken cancellationToken = default) =>
            await (await GetQueryAsync(includeDetails)).Where(predicate).ToListAsync(cancellationToken);

        public virtual async Task<long> GetCountAsync(CancellationToken cancellationToken = default) =>
            await (await GetQueryableAsync()).LongCountAsync(cancellationToken);

        public virtual async Task<List<TEntity>> GetPagedListAsync(int skipCount, int maxResultCount, string sorting, bool includeDetails = false, CancellationToken cancellationToken = default) =>
            await DynamicSorting.OrderBy(await GetQueryAsync(includeDetails), sorting).Skip(skipCount).Take(maxResultCount).ToListAsync(cancellationToken);

        public virtual async Task<TEntity?> FindAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true, CancellationToken cancellationToken = default) =>
            await (await GetQueryAsync(includeDetails)).Where(predicate).SingleOrDefaultAsync(cancellationToken);

        public virtual async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true, CancellationToken cancellationToken = default) =>
            await FindAsync(predicate, includeDetails, cancellationToken) ?? throw new EntityNotFoundException(typeof(TEntity));

        public virtual async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var context = await GetEfContextAsync();
            EfCoreEntityHelper.AssignIds(context, entity, AbpDbContextServices.Get<IGuidGenerator>(context));
            var saved = (await context.Set<TEntity>().AddAsync(entity, cancellationToken)).Entity;
            if (autoSave) await context.SaveChangesAsync(cancellationToken);
            return saved;
        }

        public virtual async Task InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            foreach (var entity in entities.ToList()) await InsertAsync(entity, false, cancellationToken);
            if (autoSave) await (await GetEfContextAsync()).SaveChangesAsync(cancellationToken);
        }

        public virtual async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var context = await GetEfContextAsync();
            if (context.Entry(entity).State == EntityState.Detached)
            {
                EfCoreEntityHelper.AssignIds(context, entity, AbpDbContextServices.Get<IGuidGenerator>(context));
                context.Update(entity);
            }
            if (autoSave) await context.SaveChangesAsync(cancellationToken);
            return entity;
        }

        public virtual async Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            foreach (var entity in entities.ToList()) await UpdateAsync(entity, false, cancellationToken);
            if (autoSave) await (await GetEfContextAsync()).SaveChangesAsync(cancellationToken);
        }

        public virtual async Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var context = await GetEfContextAsync();
            if (entity is ISoftDelete && context.Model.FindEntityType(typeof(TEntity))?.FindProperty(nameof(ISoftDelete.IsDeleted)) != null)
            {
                var entry = context.Entry(entity);
                if (entry.State == EntityState.Detached) context.Attach(entity);
                entry.Property(nameof(ISoftDelete.IsDeleted)).CurrentValue = true;
            }
            else
            {
                context.Set<TEntity>().Remove(entity);
            }
            if (autoSave) await context.SaveChangesAsync(cancellationToken);
        }

        public virtual async Task DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            foreach (var entity in entities.ToList()) await DeleteAsync(entity, false, cancellationToken);
            if (autoSave) await (await GetEfContextAsync()).SaveChangesAsync(cancellationToken);
        }

        public virtual async Task DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool autoSave = false, CancellationToken cancellationToken = default) =>
            await DeleteManyAsync(await (await GetQueryableAsync()).Where(predicate).ToListAsync(cancellationToken), autoSave, cancellationToken);

        public virtual async Task DeleteDirectAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default) =>
            await (await GetQueryableAsync()).Where(predicate).ExecuteDeleteAsync(cancellationToken);
    }

    public class EfCoreRepository<TDbContext, TEntity, TKey> : EfCoreRepository<TDbContext, TEntity>, IRepository<TEntity, TKey>
        where TDbContext : IEfCoreDbContext
        where TEntity : class, IEntity<TKey>
    {
        public EfCoreRepository(IDbContextProvider<TDbContext> dbContextProvider) : base(dbContextProvider) { }

        public virtual async Task<TEntity> GetAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default) =>
            await FindAsync(id, includeDetails, cancellationToken) ?? throw new EntityNotFoundException(typeof(TEntity), id);

        public virtual async Task<TEntity?> FindAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default) =>
            includeDetails
                ? await (await WithDetailsAsync()).FirstOrDefaultAsync(EfCoreEntityHelper.IdEquals<TEntity, TKey>(id), cancellationToken)
                : await (await GetDbSetAsync()).FindAsync(new object?[] { id }, cancellationToken);

        public virtual async Task DeleteAsync(TKey id, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var entity = await FindAsync(id, false, cancellationToken);
            if (entity != null) await DeleteAsync(entity, autoSave, cancellationToken);
        }

        public virtual async Task DeleteManyAsync(IEnumerable<TKey> ids, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            foreach (var id in ids.ToList()) await DeleteAsync(id, false, cancellationToken);
            if (autoSave) await (await GetEfContextAsync()).SaveChangesAsync(cancellationToken);
        }
    }

    public class DefaultEfCoreRepository<TEntity> : EfCoreRepository<IEfCoreDbContext, TEntity> where TEntity : class, IEntity
    {
        public DefaultEfCoreRepository(IDbContextProvider<IEfCoreDbContext> dbContextProvider) : base(dbContextProvider) { }
    }

    public class DefaultEfCoreRepository<TEntity, TKey> : EfCoreRepository<IEfCoreDbContext, TEntity, TKey> where TEntity : class, IEntity<TKey>
    {
        public DefaultEfCoreRepository(IDbContextProvider<IEfCoreDbContext> dbContextProvider) : base(dbContextProvider) { }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpEfCoreServiceCollectionExtensions
    {
        public static IServiceCollection AddAbpDbContext<TDbContext>(this IServiceCollection services, Action<DbContextOptionsBuilder>? optionsAction = null)
            where TDbContext : AbpDbContext<TDbContext>
        {
            services.AddDbContext<TDbContext>(options => optionsAction?.Invoke(options));
            services.Replace(ServiceDescriptor.Scoped(sp =>
            {
                var context = ActivatorUtilities.CreateInstance<TDbContext>(sp);
                ((IAbpDbContextInternals)context).ServiceProvider = sp;
                (sp.GetService<IUnitOfWorkManager>() as UnitOfWorkManager)?.Track(context);
                return context;
            }));
            services.AddScoped<IEfCoreDbContext>(sp => sp.GetRequiredService<TDbContext>());
            return services;
        }
    }
}
