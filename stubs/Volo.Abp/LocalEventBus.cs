// Stand-in for ABP Framework: local event bus
namespace Volo.Abp.EventBus.Local;

public interface ILocalEventBus
{
    Task PublishAsync(Type eventType, object eventData, bool onUnitOfWorkComplete = true);
}

public class LocalEventBus(IServiceProvider serviceProvider) : ILocalEventBus
{

    /// <summary>
    /// Handlers run at once, while ABP defers them to unit-of-work completion when
    /// onUnitOfWorkComplete is true.
    /// </summary>
    public async Task PublishAsync(Type eventType, object eventData, bool onUnitOfWorkComplete = true)
    {
        for (var type = eventType; type != null && type != typeof(object); type = type.BaseType)
        {
            var handlerType = typeof(ILocalEventHandler<>).MakeGenericType(type);
            var method = handlerType.GetMethod(nameof(ILocalEventHandler<object>.HandleEventAsync))!;
            foreach (var handler in serviceProvider.GetServices(handlerType))
            {
                if (handler != null) await (Task)method.Invoke(handler, new[] { eventData })!;
            }
        }
    }
}
