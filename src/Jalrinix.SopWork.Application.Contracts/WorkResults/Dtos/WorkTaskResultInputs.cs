/*
 * Inputs for joining, assisting and grabbing a task result. Each names the task result and a
 * person, and the required name strings default to empty rather than null.
 */
namespace Jalrinix.SopWork.WorkResults.Dtos;

/// <summary>
/// 参与任务
/// </summary>
public class ParticipateInput
{
    public Guid WorkTaskResultId { get; set; }

    public Guid ExecutorId { get; set; }

    public string ExecutorName { get; set; } = string.Empty;
}

/// <summary>
/// 任务协同
/// </summary>
public class CooperateInput
{
    public Guid WorkTaskResultId { get; set; }

    /// <summary>
    /// 协助的执行人
    /// </summary>
    public Guid? ExecutorId { get; set; }

    /// <summary>
    /// ExecutorId and ExecutorName are both nullable, unlike the required TeamWorkerId and its
    /// empty-string name.
    /// </summary>
    public string? ExecutorName { get; set; }

    /// <summary>
    /// 协同人
    /// </summary>
    public Guid TeamWorkerId { get; set; }

    public string TeamWorkerName { get; set; } = string.Empty;
}

/// <summary>
/// 抢单
/// </summary>
public class GrabInput
{
    public Guid WorkTaskResultId { get; set; }

    public Guid ExecutorId { get; set; }

    public string ExecutorName { get; set; } = string.Empty;
}
