using Volo.Abp.Domain.Entities.Auditing;

namespace Jalrinix.SopWork.WorkResults.WorkOrders;

/// <summary>
/// 工作结果工单记录
/// </summary>
public class WorkResultWorkOrderRecord : CreationAuditedEntity<Guid>
{
    /// <summary>
    /// 工作结果Id
    /// </summary>
    public Guid WorkResultId { get; set; }

    /// <summary>
    /// 工单号
    /// </summary>
    public string? WorkOrderCode { get; set; }
}
