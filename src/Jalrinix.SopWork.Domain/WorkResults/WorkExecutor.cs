using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 执行人
/// </summary>
public class WorkExecutor : CreationAuditedEntity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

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
    public string ExecutorName { get; set; } = string.Empty;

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
    /// 完成时间
    /// </summary>
    public DateTime? FinishTime { get; set; }

    /// <summary>
    /// 是否完成
    /// </summary>
    public bool? IsCompleted { get; set; }

    /// <summary>
    /// 是否协同完成
    /// </summary>
    public bool IsCooperativeCompleted { get; set; }

    public WorkExecutor()
    {
    }

    public WorkExecutor(Guid id) : base(id)
    {
    }
}
