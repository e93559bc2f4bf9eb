using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.WorkTasks.Dtos;

/// <summary>
/// 工作任务
/// </summary>
public class WorkTaskDto : EntityDto<Guid>
{
    /// <summary>
    /// 实际开始时间
    /// </summary>
    public DateTime ActualStartTime { get; set; }

    /// <summary>
    /// 实际完成时间
    /// </summary>
    public DateTime? ActualCompleteTime { get; set; }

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
}

/// <summary>
/// 工作任务
/// </summary>
public class CreateUpdateWorkTaskDto
{
    /// <summary>
    /// 任务结果Id
    /// </summary>
    public Guid? WorkTaskResultId { get; set; }

    /// <summary>
    /// 是否完成
    /// </summary>
    public bool IsCompleted { get; set; }

    /// <summary>
    /// 实际开始时间
    /// </summary>
    public DateTime ActualStartTime { get; set; }

    /// <summary>
    /// 实际完成时间
    /// </summary>
    public DateTime? ActualCompleteTime { get; set; }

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
}
