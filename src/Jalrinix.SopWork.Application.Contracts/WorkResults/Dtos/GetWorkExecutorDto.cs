using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.WorkResults.Dtos;

/// <summary>
/// 执行人查询
/// </summary>
public class GetWorkExecutorDto : PagedAndSortedResultRequestDto
{
    public Guid? WorkTaskId { get; set; }

    public Guid? ExecutorId { get; set; }

    public Guid? WorkTaskResultId { get; set; }

    public WorkFinishType? FinishType { get; set; }

    /// <summary>
    /// 开始时间起
    /// </summary>
    public DateTime? BeginTime { get; set; }

    /// <summary>
    /// 开始时间止
    /// </summary>
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// 关键字：执行人
    /// </summary>
    public string? KeyWords { get; set; }
}
