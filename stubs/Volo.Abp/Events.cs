// Stand-in for ABP Framework: local event bus and background jobs (run inline in their own scope and unit of work)
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Volo.Abp.EventBus;
using Volo.Abp.Uow;

namespace Volo.Abp.EventBus
{
    public interface IEventHandler { }

    public interface ILocalEventHandler<in TEvent> : IEventHandler
    {
        Task HandleEventAsync(TEvent eventData);
    }
}

namespace Volo.Abp.EventBus.Local
{
    public interface ILocalEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true) where TEvent : class;
        Task PublishAsync(Type eventType, object eventData, bool onUnitOfWorkComplete = true);
    }

    public class LocalEventBus : ILocalEventBus
    {
        private readonly IServiceProvider _serviceProvider;
        public LocalEventBus(IServiceProvider serviceProvider) => _serviceProvider = serviceProvider;

        public Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true) where TEvent : class =>
            PublishAsync(eventData.GetType(), eventData, onUnitOfWorkComplete);

        public async Task PublishAsync(Type eventType, object eventData, bool onUnitOfWorkComplete = true)
        {
            for (var type = eventType; type != null && type != typeof(object); type = type.BaseType)
            {
                var handlerType = typeof(ILocalEventHandler<>).MakeGenericType(type);
                var method = handlerType.GetMethod(nameof(ILocalEventHandler<object>.HandleEventAsync))!;
                foreach (var handler in _serviceProvider.GetServices(handlerType))
                {
                    if (handler != null) await (Task)method.Invoke(handler, new[] { eventData })!;
                }
            }
        }
    }
}

namespace Volo.Abp.BackgroundJobs
{
    public enum BackgroundJobPriority : byte
    {
        Low = 5,
        BelowNormal = 10,
        Normal = 15,
        AboveNormal = 20,
        High = 25
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BackgroundJobNameAttribute : Attribute
    {
        public string Name { get; }
        public BackgroundJobNameAttribute(string name) => Name = name;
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
}
