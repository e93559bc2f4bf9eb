namespace Jalrinix.SopWork.WorkResults.Dtos;

/// <summary>
/// 任务结果统计
/// </summary>
public class WorkTaskResultStatisticsDto
{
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
}
