using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 任务结果统计
/// </summary>
public class WorkTaskResultStatistics : Entity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>
    /// 任务结果Id
    /// </summary>
    public Guid WorkTaskResultId { get; set; }

    /// <summary>
    /// 统计日期
    /// </summary>
    public DateTime StatisticTime { get; set; }

    /// <summary>
    /// 工作数
    /// </summary>
    public int WorksCount { get; set; }

    /// <summary>
    /// 已完成工作数
    /// </summary>
    public int CompletedWorksCount { get; set; }

    /// <summary>
    /// 巡检项数
    /// </summary>
    public int ItemsCount { get; set; }

    /// <summary>
    /// 已执行巡检项数
    /// </summary>
    public int ExecutedItemsCount { get; set; }

    /// <summary>
    /// 异常巡检项数
    /// </summary>
    public int AbnormalItemsCount { get; set; }

    public WorkTaskResultStatistics()
    {
    }

    public WorkTaskResultStatistics(Guid id) : base(id)
    {
    }
}
