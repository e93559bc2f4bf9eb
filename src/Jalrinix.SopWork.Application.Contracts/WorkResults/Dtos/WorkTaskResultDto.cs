using Jalrinix.AbpFlowable.Process.Dtos;
using Jalrinix.SopWork.WorkTasks.Dtos;
using Jalrinix.SopWork.Works;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.WorkResults.Dtos;

/// <summary>
/// 工作任务结果
/// </summary>
public class WorkTaskResultDto : EntityDto<Guid>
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
    /// 工作任务
    /// </summary>
    public WorkTaskDto? WorkTask { get; set; }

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
    /// 完成时间
    /// </summary>
    public DateTime? FinishTime { get; set; }

    /// <summary>
    /// 是否完成
    /// </summary>
    public bool IsCompleted { get; set; }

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
    /// 指派人姓名
    /// </summary>
    public string? AssignedPersonName { get; set; }

    /// <summary>
    /// 审批任务
    /// </summary>
    public List<ProcessTaskDto>? ProcessTaskDtos { get; set; }

    /// <summary>
    /// 统计信息
    /// </summary>
    public WorkTaskResultStatisticsDto? WorkTaskResultStatistics { get; set; }

    /// <summary>
    /// 执行人
    /// </summary>
    public List<WorkExecutorDto> Executors { get; set; } = new();

    /// <summary>
    /// 协同人
    /// </summary>
    public List<WorkTeamWorkerDto> TeamWorkers { get; set; } = new();

    /// <summary>
    /// 工作点位
    /// </summary>
    public List<WorkPointDto> Points { get; set; } = new();

    /// <summary>
    /// 工作结果
    /// </summary>
    public List<WorkResultDto> Works { get; set; } = new();

    /// <summary>
    /// 工作数
    /// </summary>
    public int WorksCount { get; set; }

    /// <summary>
    /// 停机设备数
    /// </summary>
    public int StopDeviceCount { get; set; }
}
