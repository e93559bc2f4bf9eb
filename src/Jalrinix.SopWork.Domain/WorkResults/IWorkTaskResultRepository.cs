/*
 * Extends the generic WorkTaskResult repository with a count that takes many filters and a lookup
 * of one result tied to a given user. In the count, most filters are nullable, but the status and
 * organisation lists and the excludeArchived flag are not, so every caller must supply them.
 */
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.WorkResults;

public interface IWorkTaskResultRepository : IRepository<WorkTaskResult, Guid>
{
    /// <summary>
    /// 按条件统计任务结果数量
    /// </summary>
    Task<int> GetCountAsync(string? keyWords, string? businessType, string? taskResultName, Guid? objectInstanceId, Guid? workFlowId,
        Guid? workTaskId, string? workInstanceIdentity, WorkFinishType? finishType, DateTime? planBeginTime, DateTime? planEndTime,
        DateTime? beginTime, DateTime? endTime, DateTime? downBeginTime, DateTime? downEndTime, List<WorkResultStatus> statuses,
        List<Guid> orgIds, List<Guid>? ids, Guid? executorId, Guid? canExecutorId, Guid? auditorId, bool? isAbnormal, bool? isMissing,
        bool? isDeferred, bool excludeArchived, CancellationToken cancellationToken = default);

    /// <summary>
    /// 获取当前用户的任务结果（创建人或执行人）
    /// </summary>
    Task<WorkTaskResult?> GetByIdAndUserIdAsync(Guid id, Guid userId, CancellationToken cancellationToken = default);
}
