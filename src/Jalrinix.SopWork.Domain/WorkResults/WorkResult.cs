using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 工作结果
/// </summary>
public class WorkResult : FullAuditedEntity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>
    /// 任务结果Id
    /// </summary>
    public Guid WorkTaskResultId { get; set; }

    /// <summary>
    /// 工作Id
    /// </summary>
    public Guid? WorkId { get; set; }

    /// <summary>
    /// 工单号
    /// </summary>
    public string? WorkCode { get; set; }

    /// <summary>
    /// 工作名称
    /// </summary>
    public string? WorkName { get; set; }

    /// <summary>
    /// 排序
    /// </summary>
    public int? SortNum { get; set; }

    /// <summary>
    /// 状态
    /// </summary>
    public WorkResultStatus Status { get; set; }

    /// <summary>
    /// 执行人Id
    /// </summary>
    public Guid? ExecutorId { get; set; }

    /// <summary>
    /// 执行人
    /// </summary>
    public string? ExecutorName { get; set; }

    /// <summary>
    /// 解锁Key
    /// </summary>
    public string? UnlockKey { get; set; }

    /// <summary>
    /// 解锁时间
    /// </summary>
    public DateTime? UnlockTime { get; set; }

    /// <summary>
    /// 开始时间
    /// </summary>
    public DateTime? StartTime { get; set; }

    /// <summary>
    /// 完成时间
    /// </summary>
    public DateTime? FinishTime { get; set; }

    /// <summary>
    /// 是否完成
    /// </summary>
    public bool IsCompleted { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string? Remark { get; set; }

    /// <summary>
    /// 设备状态Id
    /// </summary>
    public Guid? ResultStatusId { get; set; }

    /// <summary>
    /// 设备状态值
    /// </summary>
    public string? ResultValue { get; set; }

    /// <summary>
    /// 对象结果数
    /// </summary>
    public int ObjectResultCount { get; set; }

    /// <summary>
    /// 对象完成数
    /// </summary>
    public int ObjectCompletedCount { get; set; }

    /// <summary>
    /// 对象异常数
    /// </summary>
    public int ObjectAbnormalCount { get; set; }

    /// <summary>
    /// 结果属性
    /// </summary>
    public string? WorkResultProperty { get; set; }

    /// <summary>
    /// 业务数据
    /// </summary>
    public string? BusinessData { get; set; }

    /// <summary>
    /// 巡检项结果
    /// </summary>
    public ICollection<WorkResultItem> Items { get; set; } = new List<WorkResultItem>();

    /// <summary>
    /// 设置设备状态
    /// </summary>
    public void SetResultStatus(Guid? resultStatusId, string? value)
    {
        ResultStatusId = resultStatusId;
        ResultValue = value;
    }
}
