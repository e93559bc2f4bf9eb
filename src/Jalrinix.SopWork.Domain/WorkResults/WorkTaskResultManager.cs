/*
 * Domain operations on task results: archiving the earlier results of a work task, deleting a
 * result together with its attachment and statistics rows, and counting work results per task
 * result. Four repositories are injected, and there is no other state. The stop-device count
 * compares each work result's ResultValue with StopDeviceStateValue, so that string must match the
 * value stored through SetResultStatus.
 */
using Jalrinix.SopWork.WorkResults.Dtos;
using Jalrinix.SopWork.WorkResults.Models;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SopWork.WorkResults;

public class WorkTaskResultManager : DomainService, IWorkTaskResultManager
{
    /// <summary>
    /// 设备状态基础数据中表示停机的值
    /// </summary>
    public const string StopDeviceStateValue = "Stopped";

    private readonly IWorkTaskResultRepository _workTaskResultRepository;
    private readonly IWorkResultRepository _workResultRepository;
    private readonly IWorkTaskResultAttachmentRepository _workTaskResultAttachmentRepository;
    private readonly IWorkTaskResultStatisticsRepository _workTaskResultStatisticsRepository;

    public WorkTaskResultManager(IWorkTaskResultRepository workTaskResultRepository, IWorkResultRepository workResultRepository,
        IWorkTaskResultAttachmentRepository workTaskResultAttachmentRepository,
        IWorkTaskResultStatisticsRepository workTaskResultStatisticsRepository)
    {
        _workTaskResultRepository = workTaskResultRepository;
        _workResultRepository = workResultRepository;
        _workTaskResultAttachmentRepository = workTaskResultAttachmentRepository;
        _workTaskResultStatisticsRepository = workTaskResultStatisticsRepository;
    }

    public async Task SetIsArchiveAsync(CreateUpdateWorkTaskResultDto input)
    {
        // With no work task id there is nothing to match, so it returns without touching the
        // database.
        if (input.WorkTaskId == null)
        {
            return;
        }

        // Every unarchived result of the task is loaded, flagged and written back in one
        // UpdateManyAsync call; a result of this task that was already inserted is archived as
        // well, so the call must come before the new result is saved.
        var results = await _workTaskResultRepository.GetListAsync(x => x.WorkTaskId == input.WorkTaskId && !x.IsArchive);
        foreach (var result in results)
        {
            result.IsArchive = true;
        }

        await _workTaskResultRepository.UpdateManyAsync(results);
    }

    public async Task DeleteAsync(Guid id)
    {
        // GetAsync throws when the id does not exist, so an unknown id deletes nothing; the
        // dependent attachment and statistics rows are removed before the task result itself.
        var result = await _workTaskResultRepository.GetAsync(id);
        await _workTaskResultAttachmentRepository.DeleteAsync(x => x.WorkTaskResultId == id);
        await _workTaskResultStatisticsRepository.DeleteAsync(x => x.WorkTaskResultId == id);
        await _workTaskResultRepository.DeleteAsync(result);
    }

    public async Task<List<WorkTaskResultStatModel>> GetStatsForListAsync(IEnumerable<Guid> workTaskResultIds)
    {
        // The ids are materialised once so Contains becomes a list filter in SQL. For example,
        // result A with three work results, one of them with ResultValue "Stopped", yields
        // WorksCount 3 and StopDeviceCount 1; an id with no work results produces no row at all.
        var ids = workTaskResultIds.ToList();
        var query = await _workResultRepository.GetQueryableAsync();
        return query.Where(x => ids.Contains(x.WorkTaskResultId))
            .GroupBy(x => x.WorkTaskResultId)
            .Select(g => new WorkTaskResultStatModel
            {
                WorkTaskResultId = g.Key,
                WorksCount = g.Count(),
                StopDeviceCount = g.Count(x => x.ResultValue == StopDeviceStateValue)
            })
            .ToList();
    }
}
