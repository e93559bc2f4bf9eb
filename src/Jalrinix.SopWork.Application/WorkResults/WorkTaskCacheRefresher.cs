/*
 * Keeps the distributed WorkTaskDto cache in step with WorkTask changes. On each local
 * entity-changed event it drops the entry keyed by the task's Id string, then stores a freshly
 * mapped DTO under the same key unless the event is a deletion.
 */
using Jalrinix.SopWork.WorkTasks;
using Jalrinix.SopWork.WorkTasks.Dtos;
using System.Threading.Tasks;
using Volo.Abp.Caching;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Uow;

namespace Jalrinix.SopWork.WorkResults;

public class WorkTaskCacheRefresher : ILocalEventHandler<EntityChangedEventData<WorkTask>>, ITransientDependency
{
    protected IDistributedCache<WorkTaskDto> WorkTaskCache { get; }
    protected IObjectMapper ObjectMapper { get; }

    public WorkTaskCacheRefresher(IObjectMapper objectMapper, IDistributedCache<WorkTaskDto> workTaskCache)
    {
        ObjectMapper = objectMapper;
        WorkTaskCache = workTaskCache;
    }

    [UnitOfWork]
    public virtual async Task HandleEventAsync(EntityChangedEventData<WorkTask> eventData)
    {
        // Removing first means that if mapping or storing fails, no stale DTO stays cached.
        await WorkTaskCache.RemoveAsync(eventData.Entity.Id.ToString()).ConfigureAwait(false);
        // Deletion events end here so the removed task is not re-cached; created and updated
        // events fall through.
        if (eventData is EntityDeletedEventData<WorkTask>) return;
        await SetWorkTaskAsync(eventData.Entity).ConfigureAwait(false);
    }

    private async Task SetWorkTaskAsync(WorkTask entity)
    {
        // The key must match the Id.ToString() form used for removal.
        await WorkTaskCache.SetAsync(entity.Id.ToString(), ObjectMapper.Map<WorkTask, WorkTaskDto>(entity)).ConfigureAwait(false);
    }
}
