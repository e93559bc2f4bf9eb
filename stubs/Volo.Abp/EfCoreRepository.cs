// Stand-in for ABP Framework: repositories on EF Core
namespace Volo.Abp.Domain.Repositories.EntityFrameworkCore;

public class EfCoreRepository<TDbContext, TEntity> : IRepository<TEntity>
    where TDbContext : IEfCoreDbContext
    where TEntity : class, IEntity
{
    private readonly IDbContextProvider<TDbContext> _dbContextProvider;

    public EfCoreRepository(IDbContextProvider<TDbContext> dbContextProvider) => _dbContextProvider = dbContextProvider;

    public virtual Task<TDbContext> GetDbContextAsync() => _dbContextProvider.GetDbContextAsync();
    protected async Task<DbContext> GetEfContextAsync() => (DbContext)(object)(await GetDbContextAsync())!;
    public IAsyncQueryableExecuter AsyncExecuter { get; } = new AsyncQueryableExecuter();

    public virtual async Task<DbSet<TEntity>> GetDbSetAsync() => (await GetEfContextAsync()).Set<TEntity>();
    public virtual async Task<IQueryable<TEntity>> GetQueryableAsync() => await GetDbSetAsync();

    /// <summary>
    /// In ABP, WithDetailsAsync returns the plain query unless a default details function is
    /// configured. This stub instead includes every collection navigation, walking down recursively
    /// and skipping any entity type already on the current path, so the default true includeDetails
    /// of FindAsync and GetAsync loads whole child graphs.
    /// </summary>
    public virtual async Task<IQueryable<TEntity>> WithDetailsAsync()
    {
        var context = await GetEfContextAsync();
        IQueryable<TEntity> query = await GetQueryableAsync();
        foreach (var path in EfCoreEntityHelper.GetIncludePaths(context, typeof(TEntity))) query = query.Include(path);
        return query;
    }

    protected async Task<IQueryable<TEntity>> GetQueryAsync(bool includeDetails) => includeDetails ? await WithDetailsAsync() : await GetQueryableAsync();

    public virtual async Task<List<TEntity>> GetListAsync(bool includeDetails = false, CancellationToken cancellationToken = default) =>
        await (await GetQueryAsync(includeDetails)).ToListAsync(cancellationToken);

    public virtual async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false, CancellationToken cancellationToken = default) =>
        await (await GetQueryAsync(includeDetails)).Where(predicate).ToListAsync(cancellationToken);

    public virtual async Task<TEntity?> FindAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true, CancellationToken cancellationToken = default) =>
        await (await GetQueryAsync(includeDetails)).Where(predicate).SingleOrDefaultAsync(cancellationToken);

    public virtual async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true, CancellationToken cancellationToken = default) =>
        await FindAsync(predicate, includeDetails, cancellationToken) ?? throw new EntityNotFoundException(typeof(TEntity));

    public virtual async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
    {
        var context = await GetEfContextAsync();
        EfCoreEntityHelper.PrepareNew(context, new[] { entity });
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
        EfCoreEntityHelper.PrepareNew(context, new[] { entity });
        if (context.Entry(entity).State == EntityState.Detached) context.Update(entity);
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
            EfCoreEntityHelper.PrepareNew(context, new[] { entity });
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

}

public class DefaultEfCoreRepository<TEntity> : EfCoreRepository<IEfCoreDbContext, TEntity> where TEntity : class, IEntity
{
    public DefaultEfCoreRepository(IDbContextProvider<IEfCoreDbContext> dbContextProvider) : base(dbContextProvider) { }
}

public class DefaultEfCoreRepository<TEntity, TKey> : EfCoreRepository<IEfCoreDbContext, TEntity, TKey> where TEntity : class, IEntity<TKey>
{
    public DefaultEfCoreRepository(IDbContextProvider<IEfCoreDbContext> dbContextProvider) : base(dbContextProvider) { }
}
