using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.WorkResults.Dtos;

/// <summary>
/// 任务结果查询
/// </summary>
public class GetWorkTaskResultDto : PagedAndSortedResultRequestDto
{
    /// <summary>
    /// 关键字：名称、工作实例标识、指派人
    /// </summary>
    public string? KeyWords { get; set; }

    public string? BusinessType { get; set; }

    public string? TaskResultName { get; set; }

    public Guid? ObjectInstanceId { get; set; }

    public Guid? WorkFlowId { get; set; }

    public Guid? WorkTaskId { get; set; }

    public string? WorkInstanceIdentity { get; set; }

    public WorkFinishType? FinishType { get; set; }

    /// <summary>
    /// 执行部门
    /// </summary>
    public Guid? ExecDepartmentId { get; set; }

    public List<Guid> ExecDepartmentIds { get; set; } = new();

    /// <summary>
    /// 是否包含下级组织
    /// </summary>
    public bool? IncludeChildOrgs { get; set; }

    /// <summary>
    /// 执行人
    /// </summary>
    public Guid? ExecUserId { get; set; }

    public WorkResultStatus? Status { get; set; }

    public List<WorkResultStatus> Statuses { get; set; } = new();

    /// <summary>
    /// 审批业务类型
    /// </summary>
    public string? FlowableBusinessType { get; set; }

    /// <summary>
    /// 审核人
    /// </summary>
    public Guid? Auditor { get; set; }

    /// <summary>
    /// 是否已领取
    /// </summary>
    public bool? IsReceive { get; set; }

    public DateTime? PlanBeginTime { get; set; }

    public DateTime? PlanEndTime { get; set; }

    /// <summary>
    /// 实际开始时间起
    /// </summary>
    public DateTime? BeginTime { get; set; }

    /// <summary>
    /// 实际开始时间止
    /// </summary>
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// 下发时间起
    /// </summary>
    public DateTime? DownBeginTime { get; set; }

    /// <summary>
    /// 下发时间止
    /// </summary>
    public DateTime? DownEndTime { get; set; }

    public bool? IsAbnormal { get; set; }

    public bool? IsMissing { get; set; }

    public bool? IsDeferred { get; set; }

    /// <summary>
    /// 是否包含明细
    /// </summary>
    public bool IncludeDetails { get; set; }
}
