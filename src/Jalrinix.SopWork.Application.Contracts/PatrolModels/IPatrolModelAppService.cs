/*
 * Services for patrol models, their items and the items' warnings. Each is ABP CRUD plus a batch
 * sort, and the model service also assigns patrol items in bulk.
 */
using System;
using System.Threading.Tasks;
using Jalrinix.SopWork.PatrolModels.Dtos;
using Jalrinix.SopWork.Works.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.SopWork.PatrolModels;

public interface IPatrolModelAppService : ICrudAppService<PatrolModelDto, Guid, GetPatrolModelDto, CreateUpdatePatrolModelDto>
{
    /// <summary>
    /// This method takes the model id and a list of patrol item ids in PatrolModelBatchDto.
    /// </summary>
    Task BatchItemAsync(Guid id, PatrolModelBatchDto dto);
    Task UpdateBatchSortAsync(UpdateBatchSortDto dto);
}

public interface IPatrolModelItemAppService : ICrudAppService<PatrolModelItemDto, Guid, GetPatrolModelItemDto, CreateUpdatePatrolModelItemDto>
{
    Task UpdateBatchSortAsync(Guid id, UpdateBatchSortDto dto);
}

public interface IPatrolModelItemWarnAppService : ICrudAppService<PatrolModelItemWarnDto, Guid, GetPatrolModelItemWarnDto, CreateUpdatePatrolModelItemWarnDto>
{
    Task UpdateBatchSortAsync(Guid id, UpdateBatchSortDto dto);
}
