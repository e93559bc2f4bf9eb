using Jalrinix.SopWork.WorkResults.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 巡检项结果服务
/// </summary>
public interface IWorkResultItemAppService : ICrudAppService<WorkResultItemDto, Guid, GetWorkResultItemDto, CreateUpdateWorkResultItemDto, CreateUpdateWorkResultItemDto>
{
}
