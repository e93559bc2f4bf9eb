using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.WorkResults.Dtos;

/// <summary>
/// 协同人
/// </summary>
public class WorkTeamWorkerDto : EntityDto<Guid>
{
    /// <summary>
    /// 协同人Id
    /// </summary>
    public Guid TeamWorkerId { get; set; }

    /// <summary>
    /// 协同人
    /// </summary>
    public string? TeamWorkerName { get; set; }

    /// <summary>
    /// 协助的执行人Id
    /// </summary>
    public Guid? ExecutorId { get; set; }

    /// <summary>
    /// 协助的执行人
    /// </summary>
    public string? ExecutorName { get; set; }

    /// <summary>
    /// 是否完成
    /// </summary>
    public bool? IsCompleted { get; set; }
}
