// Stand-in for ABP Framework: background jobs (run inline in their own scope and unit of work)
namespace Volo.Abp.BackgroundJobs;

public enum BackgroundJobPriority : byte
{
    Normal = 15
}

public interface IAsyncBackgroundJob<in TArgs>
{
    Task ExecuteAsync(TArgs args);
}

public abstract class AsyncBackgroundJob<TArgs> : IAsyncBackgroundJob<TArgs>
{
    public ILogger<AsyncBackgroundJob<TArgs>> Logger { get; set; } = NullLogger<AsyncBackgroundJob<TArgs>>.Instance;
    public abstract Task ExecuteAsync(TArgs args);
}

public interface IBackgroundJobManager
{
    Task<string> EnqueueAsync<TArgs>(TArgs args, BackgroundJobPriority priority = BackgroundJobPriority.Normal, TimeSpan? delay = null);
}

public class BackgroundJobRegistry
{
    public Dictionary<Type, Type> Jobs { get; } = new();
}

public class InlineBackgroundJobManager : IBackgroundJobManager
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly BackgroundJobRegistry _registry;
    private readonly ILogger<InlineBackgroundJobManager> _logger;

    public InlineBackgroundJobManager(IServiceScopeFactory scopeFactory, BackgroundJobRegistry registry, ILogger<InlineBackgroundJobManager> logger)
    {
        _scopeFactory = scopeFactory;
        _registry = registry;
        _logger = logger;
    }

    /// <summary>
    /// Unlike ABP's manager, which stores the job and returns before it runs, this stub runs the
    /// job at once in a new scope and unit of work. It ignores priority and delay, and logs a
    /// failure instead of keeping the job to retry.
    /// </summary>
    public async Task<string> EnqueueAsync<TArgs>(TArgs args, BackgroundJobPriority priority = BackgroundJobPriority.Normal, TimeSpan? delay = null)
    {
        if (!_registry.Jobs.TryGetValue(typeof(TArgs), out var jobType))
        {
            throw new AbpException($"Undefined background job for the job args type: {typeof(TArgs).AssemblyQualifiedName}");
        }
        var jobId = Guid.NewGuid().ToString();
        using var scope = _scopeFactory.CreateScope();
        var job = (IAsyncBackgroundJob<TArgs>)scope.ServiceProvider.GetRequiredService(jobType);
        if (job is AsyncBackgroundJob<TArgs> asyncJob)
        {
            asyncJob.Logger = scope.ServiceProvider.GetRequiredService<ILogger<AsyncBackgroundJob<TArgs>>>();
        }
        try
        {
            using var uow = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>().Begin(requiresNew: true);
            await job.ExecuteAsync(args);
            await uow.CompleteAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Background job {JobType} ({JobId}) failed", jobType.FullName, jobId);
        }
        return jobId;
    }
}
