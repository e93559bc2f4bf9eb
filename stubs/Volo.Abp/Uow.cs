// Stand-in for ABP Framework: unit of work (saves every AbpDbContext resolved in the scope)
namespace Volo.Abp.Uow;

public interface IUnitOfWork : IDisposable
{
    Task SaveChangesAsync(CancellationToken cancellationToken = default);
    Task CompleteAsync(CancellationToken cancellationToken = default);
}

public interface IUnitOfWorkManager
{
    IUnitOfWork? Current { get; }
    IUnitOfWork Begin(bool requiresNew = false, bool isTransactional = false);
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Interface)]
public class UnitOfWorkAttribute : Attribute
{
}

public class UnitOfWorkManager : IUnitOfWorkManager
{
    private readonly List<DbContext> _dbContexts = new();
    /// <summary>
    /// One plain field shared by all callers, unlike ABP, whose current unit of work is ambient per
    /// async flow.
    /// </summary>
    private UnitOfWork? _current;

    public IUnitOfWork? Current => _current;

    /// <summary>
    /// Ignores isTransactional and opens no transaction, unlike ABP, where it wraps the unit's
    /// changes in a database transaction.
    /// </summary>
    public IUnitOfWork Begin(bool requiresNew = false, bool isTransactional = false)
    {
        if (_current != null && !requiresNew) return new ChildUnitOfWork(_current);
        var unitOfWork = new UnitOfWork(this, _current);
        _current = unitOfWork;
        return unitOfWork;
    }

    internal void Track(DbContext dbContext)
    {
        lock (_dbContexts) _dbContexts.Add(dbContext);
    }

    internal async Task SaveAllAsync(CancellationToken cancellationToken)
    {
        List<DbContext> contexts;
        lock (_dbContexts) contexts = _dbContexts.ToList();
        foreach (var context in contexts)
        {
            await context.SaveChangesAsync(cancellationToken);
        }
    }

    internal void Exit(UnitOfWork unitOfWork)
    {
        if (_current == unitOfWork) _current = unitOfWork.Outer;
    }
}

public class UnitOfWork : IUnitOfWork
{
    private readonly UnitOfWorkManager _manager;
    internal UnitOfWork? Outer { get; }

    internal UnitOfWork(UnitOfWorkManager manager, UnitOfWork? outer)
    {
        _manager = manager;
        Outer = outer;
    }

    public Task SaveChangesAsync(CancellationToken cancellationToken = default) => _manager.SaveAllAsync(cancellationToken);

    public async Task CompleteAsync(CancellationToken cancellationToken = default)
    {
        await SaveChangesAsync(cancellationToken);
    }

    public void Dispose() => _manager.Exit(this);
}

internal sealed class ChildUnitOfWork(IUnitOfWork parent) : IUnitOfWork
{
    public Task SaveChangesAsync(CancellationToken cancellationToken = default) => parent.SaveChangesAsync(cancellationToken);
    public Task CompleteAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
    public void Dispose() { }
}
