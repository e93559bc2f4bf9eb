using Jalrinix.SopWork.WorkResults.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 工序服务
/// </summary>
public interface IWorkPointAppService : ICrudAppService<WorkPointDto, Guid, PagedAndSortedResultRequestDto, CreateUpdateWorkPointDto, CreateUpdateWorkPointDto>
{
}
