using Volo.Abp.Domain.Entities;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 执行暂停记录
/// </summary>
public class WorkExecutorPause : Entity<Guid>
{
    /// <summary>
    /// 执行人记录Id
    /// </summary>
    public Guid WorkExecutorId { get; set; }

    /// <summary>
    /// 暂停时间
    /// </summary>
    public DateTime BeginTime { get; set; }

    /// <summary>
    /// 恢复时间
    /// </summary>
    public DateTime? EndTime { get; set; }
}
