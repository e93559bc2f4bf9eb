using Jalrinix.SopWork.WorkResults.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 协同主体服务
/// </summary>
public interface IWorkExecutorAppService : ICrudAppService<WorkExecutorDto, Guid, GetWorkExecutorDto, CreateUpdateWorkExecutorDto, CreateUpdateWorkExecutorDto>
{
}
