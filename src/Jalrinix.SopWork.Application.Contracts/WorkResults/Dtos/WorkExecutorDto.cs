using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.WorkResults.Dtos;

/// <summary>
/// 执行人
/// </summary>
public class WorkExecutorDto : EntityDto<Guid>
{
    /// <summary>
    /// 工作任务Id
    /// </summary>
    public Guid? WorkTaskId { get; set; }

    /// <summary>
    /// 任务结果Id
    /// </summary>
    public Guid WorkTaskResultId { get; set; }

    /// <summary>
    /// 执行人Id
    /// </summary>
    public Guid ExecutorId { get; set; }

    /// <summary>
    /// 执行人
    /// </summary>
    public string? ExecutorName { get; set; }

    /// <summary>
    /// 完成方式
    /// </summary>
    public WorkFinishType FinishType { get; set; }

    /// <summary>
    /// 开始时间
    /// </summary>
    public DateTime? BeginTime { get; set; }

    /// <summary>
    /// 结束时间
    /// </summary>
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// 是否完成
    /// </summary>
    public bool? IsCompleted { get; set; }
}
