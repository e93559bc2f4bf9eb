using Jalrinix.SopWork.Works;

namespace Jalrinix.SopWork.WorkResults.Dtos;

/// <summary>
/// 工作任务结果
/// </summary>
public class CreateUpdateWorkTaskResultDto
{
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
    /// 审批流程Key
    /// </summary>
    public string? WorkflowKey { get; set; }

    /// <summary>
    /// 开始编号
    /// </summary>
    public int? StartNumber { get; set; }

    /// <summary>
    /// 结束编号
    /// </summary>
    public int? EndNumber { get; set; }

    /// <summary>
    /// 执行人
    /// </summary>
    public List<CreateUpdateWorkExecutorDto>? Executors { get; set; }
}
