using Jalrinix.SopWork.WorkTasks.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.SopWork.WorkTasks;

/// <summary>
/// 工作任务服务
/// </summary>
public interface IWorkTaskAppService : ICrudAppService<WorkTaskDto, Guid, PagedAndSortedResultRequestDto, CreateUpdateWorkTaskDto>
{
}
