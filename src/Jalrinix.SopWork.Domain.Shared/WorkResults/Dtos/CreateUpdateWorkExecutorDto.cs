namespace Jalrinix.SopWork.WorkResults.Dtos;

/// <summary>
/// 执行人
/// </summary>
public class CreateUpdateWorkExecutorDto
{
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
    public string ExecutorName { get; set; } = string.Empty;
}
