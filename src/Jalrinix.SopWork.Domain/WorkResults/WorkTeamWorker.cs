/*
 * Records a collaborator who helps an executor on a task result, with the collaborator's name, the
 * assisted executor, and completion flags and time. The non-public constructor serves
 * materialisation, and the public one sets identity and assignment fields in a single call.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 协同人
/// </summary>
public class WorkTeamWorker : CreationAuditedEntity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>
    /// 工作任务Id
    /// </summary>
    public Guid? WorkTaskId { get; set; }

    /// <summary>
    /// 任务结果Id
    /// </summary>
    public Guid WorkTaskResultId { get; set; }

    /// <summary>
    /// 协同人Id
    /// </summary>
    public Guid TeamWorkerId { get; set; }

    /// <summary>
    /// 协同人
    /// </summary>
    public string TeamWorkerName { get; set; } = string.Empty;

    /// <summary>
    /// 协助的执行人Id
    /// </summary>
    public Guid? ExecutorId { get; set; }

    /// <summary>
    /// 协助的执行人
    /// </summary>
    public string? ExecutorName { get; set; }

    /// <summary>
    /// 是否协同完成
    /// </summary>
    public bool? IsCooperativeCompleted { get; set; }

    /// <summary>
    /// 完成时间
    /// </summary>
    public DateTime? FinishTime { get; set; }

    /// <summary>
    /// 是否完成
    /// </summary>
    public bool? IsCompleted { get; set; }

    /// <summary>
    /// Leaves the fields at their defaults, so TeamWorkerName is an empty string and the nullable
    /// flags are null.
    /// </summary>
    protected WorkTeamWorker()
    {
    }

    /// <summary>
    /// Assigns the tenant, task, result, collaborator and executor fields; isCompleted defaults to
    /// null, and IsCooperativeCompleted and FinishTime are not set here, so they stay null until
    /// assigned later.
    /// </summary>
    public WorkTeamWorker(Guid id, Guid? tenantId, Guid? workTaskId, Guid workTaskResultId, Guid teamWorkerId, string teamWorkerName,
        Guid? executorId, string? executorName, bool? isCompleted = null) : base(id)
    {
        TenantId = tenantId;
        WorkTaskId = workTaskId;
        WorkTaskResultId = workTaskResultId;
        TeamWorkerId = teamWorkerId;
        TeamWorkerName = teamWorkerName;
        ExecutorId = executorId;
        ExecutorName = executorName;
        IsCompleted = isCompleted;
    }
}
