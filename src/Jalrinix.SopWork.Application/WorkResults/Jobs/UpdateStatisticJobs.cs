/*
 * Recomputes daily counters for work task results whose actual start time falls on the argument's
 * day. The shared base switches to the argument's tenant, loads that day's results with details,
 * and hands the list to a subclass. Subclasses either write per-result statistics rows, found or
 * inserted through GetStatisticsAsync, or write counts straight onto the loaded work results. The
 * jobs read the same day's data independently, so each can run in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.ExtendPropertyManagement.ExtendProperties;
using Jalrinix.SopWork.WorkResults.JobArgs;
using Microsoft.Extensions.Logging;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.WorkResults.Jobs;

/// <summary>
/// 按日统计：统计日期内开始的任务结果及其工作结果、巡检项结果
/// </summary>
public abstract class UpdateStatisticJob<TArgs> : AsyncBackgroundJob<TArgs> where TArgs : UpdateStatisticArgs
{
    protected ICurrentTenant CurrentTenant { get; }
    protected IWorkTaskResultRepository WorkTaskResultRepository { get; }
    protected IWorkTaskResultStatisticsRepository StatisticsRepository { get; }

    protected UpdateStatisticJob(ICurrentTenant currentTenant, IWorkTaskResultRepository workTaskResultRepository,
        IWorkTaskResultStatisticsRepository statisticsRepository)
    {
        CurrentTenant = currentTenant;
        WorkTaskResultRepository = workTaskResultRepository;
        StatisticsRepository = statisticsRepository;
    }

    public override async Task ExecuteAsync(TArgs args)
    {
        // All repository access happens inside this scope so queries are filtered by
        // args.TenantId. Disposing the scope restores the previous tenant.
        using (CurrentTenant.Change(args.TenantId))
        {
            // The window is half-open. A StatisticTime of 15:30 gives begin at 00:00 that day and
            // end at 00:00 the next, so a result starting exactly at the next midnight belongs to
            // the next day's run.
            var begin = args.StatisticTime.Date;
            var end = begin.AddDays(1);
            // includeDetails is needed because every subclass walks result.Works and each work's
            // Items.
            var results = await WorkTaskResultRepository.GetListAsync(x => x.ActualStartTime >= begin && x.ActualStartTime < end, includeDetails: true);
            await UpdateAsync(begin, results);
            Logger.LogInformation("{Job}: {Count} work task results of {Day:yyyy-MM-dd}", GetType().Name, results.Count, begin);
        }
    }

    protected abstract Task UpdateAsync(DateTime statisticTime, List<WorkTaskResult> results);

    /// <summary>
    /// Reuses the statistics row for a result, or inserts one stamped with the result's tenant and
    /// id. StatisticTime is assigned on both paths after the lookup or insert, so it always
    /// reflects the current run's day.
    /// </summary>
    protected async Task<WorkTaskResultStatistics> GetStatisticsAsync(WorkTaskResult result, DateTime statisticTime)
    {
        var statistics = await StatisticsRepository.FindAsync(x => x.WorkTaskResultId == result.Id);
        if (statistics == null)
        {
            statistics = await StatisticsRepository.InsertAsync(new WorkTaskResultStatistics
            {
                TenantId = result.TenantId,
                WorkTaskResultId = result.Id
            });
        }
        statistics.StatisticTime = statisticTime;
        return statistics;
    }

    /// <summary>
    /// An item counts as executed if it has an execution time or a result. A result recorded
    /// without a time still counts.
    /// </summary>
    protected static bool IsExecuted(WorkResultItem item) => item.ExecTime != null || item.Result != null;

    /// <summary>
    /// &amp;&amp; binds tighter than ||. Any item with Level above 0 is abnormal. Otherwise only
    /// Number items whose Result parses and falls outside the bounds are abnormal. For example,
    /// with Minimum 10 and Maximum 20, "25" is abnormal and "abc" is not. A null bound makes its
    /// comparison false, so it never triggers.
    /// </summary>
    protected static bool IsAbnormal(WorkResultItem item) => item.Level > 0
        || item.DataType == ExtendPropertyDataTypes.Number && decimal.TryParse(item.Result, out var value) && (value > item.Maximum || value < item.Minimum);
}

/// <summary>
/// 统计任务结果的工作数与已完成工作数
/// </summary>
public class WorkTaskResultUpdateStatisticJob : UpdateStatisticJob<WorkTaskResultUpdateStatisticArgs>
{
    public WorkTaskResultUpdateStatisticJob(ICurrentTenant currentTenant, IWorkTaskResultRepository workTaskResultRepository,
        IWorkTaskResultStatisticsRepository statisticsRepository) : base(currentTenant, workTaskResultRepository, statisticsRepository)
    {
    }

    protected override async Task UpdateAsync(DateTime statisticTime, List<WorkTaskResult> results)
    {
        foreach (var result in results)
        {
            var statistics = await GetStatisticsAsync(result, statisticTime);
            // Overwrites rather than adds, so rerunning the job for the same day gives the same
            // counts.
            statistics.WorksCount = result.Works.Count;
            statistics.CompletedWorksCount = result.Works.Count(x => x.IsCompleted);
        }
    }
}

/// <summary>
/// 统计工作结果的对象数、已完成数与异常数
/// </summary>
public class WorkResultUpdateStatisticJob : UpdateStatisticJob<WorkResultUpdateStatisticArgs>
{
    public WorkResultUpdateStatisticJob(ICurrentTenant currentTenant, IWorkTaskResultRepository workTaskResultRepository,
        IWorkTaskResultStatisticsRepository statisticsRepository) : base(currentTenant, workTaskResultRepository, statisticsRepository)
    {
    }

    /// <summary>
    /// Writes counts onto the work entities themselves rather than statistics rows. It performs no
    /// awaits, so it returns a completed task.
    /// </summary>
    protected override Task UpdateAsync(DateTime statisticTime, List<WorkTaskResult> results)
    {
        foreach (var work in results.SelectMany(x => x.Works))
        {
            work.ObjectResultCount = work.Items.Count;
            work.ObjectCompletedCount = work.Items.Count(IsExecuted);
            work.ObjectAbnormalCount = work.Items.Count(IsAbnormal);
        }
        return Task.CompletedTask;
    }
}

/// <summary>
/// 统计任务结果的巡检项数、已执行数与异常数，并标记异常与漏检
/// </summary>
public class WorkTaskItemResultUpdateStatisticJob : UpdateStatisticJob<WorkTaskItemResultUpdateStatisticArgs>
{
    public WorkTaskItemResultUpdateStatisticJob(ICurrentTenant currentTenant, IWorkTaskResultRepository workTaskResultRepository,
        IWorkTaskResultStatisticsRepository statisticsRepository) : base(currentTenant, workTaskResultRepository, statisticsRepository)
    {
    }

    protected override async Task UpdateAsync(DateTime statisticTime, List<WorkTaskResult> results)
    {
        foreach (var result in results)
        {
            // Flattens items across all works of the result so the counts cover the whole task
            // result.
            var items = result.Works.SelectMany(x => x.Items).ToList();
            var statistics = await GetStatisticsAsync(result, statisticTime);
            statistics.ItemsCount = items.Count;
            statistics.ExecutedItemsCount = items.Count(IsExecuted);
            statistics.AbnormalItemsCount = items.Count(IsAbnormal);
            // Overwritten on every run, so a result with no abnormal items is set back to false.
            result.IsAbnormal = statistics.AbnormalItemsCount > 0;
            // Missing requires a completed result with unexecuted items. A completed result with
            // 10 items and 8 executed is missing; an unfinished result is never missing.
            result.IsMissing = result.IsCompleted && statistics.ExecutedItemsCount < statistics.ItemsCount;
        }
    }
}
