/*
 * Service for work task results. It offers ABP CRUD with one DTO for both create and update, plus
 * counting, an audit listing, participation, cooperation, grabbing, several submission paths, two
 * flow callbacks, attachment removal and queries for executors, the task and statistics.
 */
using Jalrinix.AbpFlowable.Dtos;
using Jalrinix.SopWork.WorkResults.Dtos;
using Jalrinix.SopWork.WorkTasks.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 工作结果服务
/// </summary>
public interface IWorkTaskResultAppService : ICrudAppService<WorkTaskResultDto, Guid, GetWorkTaskResultDto, CreateUpdateWorkTaskResultDto, CreateUpdateWorkTaskResultDto>
{
    /// <summary>
    /// This method takes the same filter type as GetListAsync but returns a plain int count.
    /// </summary>
    Task<int> GetListCountAsync(GetWorkTaskResultDto input);

    Task<PagedResultDto<WorkTaskResultDto>> GetListForAuditAsync(GetWorkTaskResultDto input);

    Task ParticipateAsync(ParticipateInput input);

    Task CooperateAsync(CooperateInput input);

    Task GrabAsync(GrabInput input);

    Task SubmitWorkResultAsync(SubmitWorkResultDto submitWorkResult);

    Task SubmitWorkResultFlowable(Guid id);

    Task CreateWorkResultAsync(Guid id);

    Task WorkflowCallback(ProcessCallbackRequestDto input);

    /// <summary>
    /// ApprovalCallback takes the same input type as WorkflowCallback.
    /// </summary>
    Task ApprovalCallback(ProcessCallbackRequestDto input);

    Task Submit(SubmitWorkTaskResultDto submitWorkTaskResult);

    Task DeleteAttachmentAsync(Guid attachmentId);

    Task<List<WorkExecutorDto>> GetExecutorAsync(Guid workTaskResultId);

    Task<WorkTaskDto> GetWorkTaskAsync(Guid id);

    Task<WorkTaskResultStatisticsDto> GetWorkTaskResultStatisticsAsync(Guid workTaskResultId);
}
