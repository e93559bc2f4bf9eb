using System.ComponentModel.DataAnnotations.Schema;
using Jalrinix.SopWork.Domain.Shared.WorkResultExtendProperties;
using Jalrinix.SopWork.WorkResults.Dtos;
using Jalrinix.SopWork.Works;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 工作任务结果
/// </summary>
public class WorkTaskResult : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    /// <summary>
    /// Null means the host side. The raw SQL in the Dapper repository repeats this tenant check
    /// itself, because it bypasses ABP's filters.
    /// </summary>
    public Guid? TenantId { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// 业务类型
    /// </summary>
    public string? BusinessType { get; set; }

    /// <summary>
    /// 工作流程Id
    /// </summary>
    public Guid? WorkFlowId { get; set; }

    /// <summary>
    /// 工作任务Id
    /// </summary>
    public Guid? WorkTaskId { get; set; }

    /// <summary>
    /// 工单记录Id
    /// </summary>
    public Guid? TaskRecordId { get; set; }

    /// <summary>
    /// 对象实例Id
    /// </summary>
    public Guid? ObjectInstanceId { get; set; }

    /// <summary>
    /// 工作实例标识
    /// </summary>
    public string? WorkInstanceIdentity { get; set; }

    /// <summary>
    /// 执行部门Id
    /// </summary>
    public Guid? ExecDepartmentId { get; set; }

    /// <summary>
    /// 任务类型
    /// </summary>
    public WorkTaskType TaskType { get; set; }

    /// <summary>
    /// 完成方式
    /// </summary>
    public WorkFinishType FinishType { get; set; }

    /// <summary>
    /// 状态
    /// </summary>
    public WorkResultStatus Status { get; set; }

    /// <summary>
    /// 计划开始时间
    /// </summary>
    public DateTime? PlanBeginTime { get; set; }

    /// <summary>
    /// 计划结束时间
    /// </summary>
    public DateTime? PlanEndTime { get; set; }

    /// <summary>
    /// 下发时间
    /// </summary>
    public DateTime? DownTime { get; set; }

    /// <summary>
    /// 实际开始时间
    /// </summary>
    public DateTime ActualStartTime { get; set; }

    /// <summary>
    /// 实际完成时间
    /// </summary>
    public DateTime? ActualCompleteTime { get; set; }

    /// <summary>
    /// 完成时间
    /// </summary>
    public DateTime? FinishTime { get; set; }

    /// <summary>
    /// 是否完成
    /// </summary>
    public bool IsCompleted { get; set; }

    /// <summary>
    /// 是否协同完成
    /// </summary>
    public bool IsCooperativeCompleted { get; set; }

    /// <summary>
    /// 是否异常
    /// </summary>
    public bool IsAbnormal { get; set; }

    /// <summary>
    /// 是否漏检
    /// </summary>
    public bool IsMissing { get; set; }

    /// <summary>
    /// 是否延期
    /// </summary>
    public bool IsDeferred { get; set; }

    /// <summary>
    /// 是否归档
    /// </summary>
    public bool IsArchive { get; set; }

    /// <summary>
    /// 开始编号
    /// </summary>
    public int? StartNumber { get; set; }

    /// <summary>
    /// 结束编号
    /// </summary>
    public int? EndNumber { get; set; }

    /// <summary>
    /// 审批流程Key
    /// </summary>
    public string? WorkflowKey { get; set; }

    /// <summary>
    /// 流程实例Id
    /// </summary>
    public string? ProcessInstanceId { get; set; }

    /// <summary>
    /// 流程分组
    /// </summary>
    public string? WorkFlowGroupName { get; set; }

    /// <summary>
    /// 提交人Id
    /// </summary>
    public Guid? SubmitUserId { get; set; }

    /// <summary>
    /// 提交时间
    /// </summary>
    public DateTime? SubmitTime { get; set; }

    /// <summary>
    /// 审批候选人Id，逗号分隔
    /// </summary>
    public string? CandidateUserIds { get; set; }

    /// <summary>
    /// 根任务类型
    /// </summary>
    public int RootTaskType { get; set; }

    /// <summary>
    /// 根点位Id
    /// </summary>
    public Guid? RootPointId { get; set; }

    /// <summary>
    /// 指派人姓名
    /// </summary>
    public string? AssignedPersonName { get; set; }

    /// <summary>
    /// 用户Id
    /// </summary>
    public Guid? UserId { get; set; }

    /// <summary>
    /// 用户名
    /// </summary>
    public string? UserName { get; set; }

    /// <summary>
    /// 扩展属性
    /// </summary>
    public WorkTaskResultExtendProperty? ExtendProperty { get; set; }

    /// <summary>
    /// 创建时指定的执行人
    /// </summary>
    [NotMapped]
    public List<CreateUpdateWorkExecutorDto>? WorkExecutors { get; set; }

    /// <summary>
    /// 执行人
    /// </summary>
    public ICollection<WorkExecutor> Executors { get; set; } = new List<WorkExecutor>();

    /// <summary>
    /// 协同人
    /// </summary>
    public ICollection<WorkTeamWorker> TeamWorkers { get; set; } = new List<WorkTeamWorker>();

    /// <summary>
    /// 工作结果
    /// </summary>
    public ICollection<WorkResult> Works { get; set; } = new List<WorkResult>();


    /// <summary>
    /// 工作点位
    /// </summary>
    public ICollection<WorkPoint> Points { get; set; } = new List<WorkPoint>();

    /// <summary>
    /// 工作结果附件
    /// </summary>
    public ICollection<WorkResultAttachment> WorkResultAttachments { get; set; } = new List<WorkResultAttachment>();

    /// <summary>
    /// Sets nothing, so Status keeps its enum default rather than the Executing state the other
    /// constructor gives.
    /// </summary>
    public WorkTaskResult()
    {
    }

    /// <summary>
    /// Starts a result in Executing. Submit, Reject and Complete drive the later states.
    /// </summary>
    public WorkTaskResult(Guid taskRecordId, DateTime actualStartTime, DateTime actualCompleteTime, int rootTaskType, Guid? rootPointId,
        string? userName, string? assignedPersonName, Guid? tenantId, Guid userId)
    {
        TaskRecordId = taskRecordId;
        ActualStartTime = actualStartTime;
        // default(DateTime) stands for not completed yet and is stored as null.
        ActualCompleteTime = actualCompleteTime == default ? null : actualCompleteTime;
        RootTaskType = rootTaskType;
        RootPointId = rootPointId;
        UserName = userName;
        AssignedPersonName = assignedPersonName;
        TenantId = tenantId;
        UserId = userId;
        Status = WorkResultStatus.Executing;
    }

    /// <summary>
    /// 提交审批
    /// </summary>
    public void Submit(string processInstanceId, string workFlowGroupName, Guid userId, WorkTaskResultBusinessData? businessData, List<string>? candidateUserIds)
    {
        // Sets Status to Wait whatever the current state is. The approval details are overwritten
        // on every call.
        ProcessInstanceId = processInstanceId;
        WorkFlowGroupName = workFlowGroupName;
        SubmitUserId = userId;
        // Local server time, not UTC. Complete uses the same clock.
        SubmitTime = DateTime.Now;
        // Joined with commas, e.g. ["a","b"] gives "a,b". A null list stays null, but an empty
        // list gives an empty string.
        CandidateUserIds = candidateUserIds == null ? null : string.Join(",", candidateUserIds);
        // IsDeferred is only raised here. No method in this class clears it, Reject included.
        if (businessData?.HasTaskPostpempent == true)
        {
            IsDeferred = true;
        }
        Status = WorkResultStatus.Wait;
    }

    /// <summary>
    /// 审批驳回
    /// </summary>
    /// <param name="reDo">驳回后重新执行</param>
    public void Reject(bool reDo = false)
    {
        // reDo sends the result back to Executing for rework; otherwise it goes back to Draft. The
        // submission fields stay as they were.
        Status = reDo ? WorkResultStatus.Executing : WorkResultStatus.Draft;
        IsCompleted = false;
        // Cleared so that the next Complete stamps a new finish time.
        FinishTime = null;
    }

    /// <summary>
    /// 审批通过
    /// </summary>
    public void Complete()
    {
        // Status and IsCompleted change together. Keep them in step, as Reject does in reverse.
        Status = WorkResultStatus.Completed;
        IsCompleted = true;
        // An existing finish time is kept, so completing twice does not move it.
        FinishTime ??= DateTime.Now;
    }
}
