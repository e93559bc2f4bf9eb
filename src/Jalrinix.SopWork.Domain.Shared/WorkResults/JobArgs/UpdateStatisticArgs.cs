using System;

namespace Jalrinix.SopWork.WorkResults.JobArgs;

/// <summary>
/// 按日统计的后台任务参数
/// </summary>
public abstract class UpdateStatisticArgs
{
    public Guid? TenantId { get; set; }

    /// <summary>
    /// 统计日期（当日零点）
    /// </summary>
    public DateTime StatisticTime { get; set; }
}

/// <summary>
/// 统计任务结果的工作数
/// </summary>
public class WorkTaskResultUpdateStatisticArgs : UpdateStatisticArgs
{
}

/// <summary>
/// 统计工作结果的对象数
/// </summary>
public class WorkResultUpdateStatisticArgs : UpdateStatisticArgs
{
}

/// <summary>
/// 统计任务结果的巡检项数
/// </summary>
public class WorkTaskItemResultUpdateStatisticArgs : UpdateStatisticArgs
{
}
