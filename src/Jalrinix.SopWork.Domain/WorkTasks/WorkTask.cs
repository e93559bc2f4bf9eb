using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.WorkTasks;

/// <summary>
/// 工作任务
/// </summary>
public class WorkTask : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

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
