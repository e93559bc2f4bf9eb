/*
 * Patrol item and item-warning services. Each is ABP CRUD plus a batch sort, and the item service
 * also has two sync operations that take the sync DTOs.
 */
using System;
using System.Threading.Tasks;
using Jalrinix.SopWork.PatrolItems.Dtos;
using Jalrinix.SopWork.Works.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.SopWork.PatrolItems;

public interface IPatrolItemAppService : ICrudAppService<PatrolItemDto, Guid, GetPatrolItemDto, CreateUpdatePatrolItemDto>
{
    Task UpdateBatchSortAsync(UpdateBatchSortDto dto);
    Task SyncItemDataAsync(SyncItemDataDto dto);
    Task SyncItemAsync(SyncItemDto input);
}

public interface IPatrolItemWarnAppService : ICrudAppService<PatrolItemWarnDto, Guid, GetPatrolItemWarnDto, CreateUpdatePatrolItemWarnDto>
{
    /// <summary>
    /// This overload takes a Guid alongside the sort payload, unlike the item service's
    /// UpdateBatchSortAsync.
    /// </summary>
    Task UpdateBatchSortAsync(Guid id, UpdateBatchSortDto dto);
}
