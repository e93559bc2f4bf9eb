/*
 * The query contract for the task-result approval list: one method returns a filtered, sorted page
 * and the other counts rows for the same filters, so both need identical filter values for page
 * totals to match.
 */
namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 任务结果审核列表查询
/// </summary>
public interface IWorkTaskResultDapperRepository
{
    /// <summary>
    /// skipCount and maxResultCount pick the page; includeDetails and sorting shape only this list
    /// query, which is why the count takes neither.
    /// </summary>
    Task<List<WorkTaskResult>> GetListForAuditListAsync(string? keyWords, string? businessType, Guid? workFlowId, List<Guid> orgIds,
        List<Guid> userIds, Guid? canExecutorId, DateTime? planBeginTime, DateTime? planEndTime, DateTime? beginTime, DateTime? endTime, bool? isAbnormal,
        bool? isMissing, bool? isDeferred, List<int>? statuses, List<Guid>? ids, bool includeDetails, string? sorting, int skipCount,
        int maxResultCount);

    Task<int> GetCountForAuditListAsync(string? keyWords, string? businessType, Guid? workFlowId, List<Guid> orgIds, List<Guid> userIds,
        Guid? canExecutorId, DateTime? planBeginTime, DateTime? planEndTime, DateTime? beginTime, DateTime? endTime, bool? isAbnormal, bool? isMissing,
        bool? isDeferred, List<int>? statuses, List<Guid>? ids);
}
