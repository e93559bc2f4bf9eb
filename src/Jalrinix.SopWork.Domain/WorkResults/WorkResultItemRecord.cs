using Volo.Abp.Domain.Entities.Auditing;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 巡检项结果记录
/// </summary>
public class WorkResultItemRecord : CreationAuditedEntity<Guid>
{
    /// <summary>
    /// 巡检项结果Id
    /// </summary>
    public Guid WorkResultItemId { get; set; }

    /// <summary>
    /// 执行结果
    /// </summary>
    public string? Result { get; set; }

    /// <summary>
    /// 执行时间
    /// </summary>
    public DateTime? ExecTime { get; set; }
}
