/*
 * Provides EF Core repositories over SopWorkDbContext for work task results and their child
 * records. WithDetailsAsync gives WorkTaskResult queries five child collections plus each work's
 * items, and GetByIdAndUserIdAsync builds on it. GetCountAsync instead starts from the plain
 * queryable, since it only counts. WorkResult details carry its items, and the remaining
 * repositories add nothing to the base class.
 */
using Jalrinix.SopWork.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Jalrinix.SopWork.WorkResults;

public class EfCoreWorkTaskResultRepository : EfCoreRepository<SopWorkDbContext, WorkTaskResult, Guid>, IWorkTaskResultRepository
{
    public EfCoreWorkTaskResultRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }

    /// <summary>
    /// Each Include is chained on the base queryable, so every caller gets executors, team workers,
    /// points, attachments and works loaded together. ThenInclude also pulls in each work's items.
    /// </summary>
    public override async Task<IQueryable<WorkTaskResult>> WithDetailsAsync()
    {
        return (await GetQueryableAsync())
            .Include(x => x.Executors)
            .Include(x => x.TeamWorkers)
            .Include(x => x.Points)
            .Include(x => x.WorkResultAttachments)
            .Include(x => x.Works).ThenInclude(x => x.Items);
    }

    /// <summary>
    /// All conditions are ANDed, and each applies only when its argument is given: a non-blank
    /// string, a value, or a non-empty list. With every filter unset and excludeArchived false, the
    /// method counts every row. Date bounds are inclusive, and beginTime and endTime both bound
    /// ActualStartTime. Example: an empty statuses list with isAbnormal true counts all abnormal
    /// results, whatever their status.
    /// </summary>
    public async Task<int> GetCountAsync(string? keyWords, string? businessType, string? taskResultName, Guid? objectInstanceId, Guid? workFlowId,
        Guid? workTaskId, string? workInstanceIdentity, WorkFinishType? finishType, DateTime? planBeginTime, DateTime? planEndTime,
        DateTime? beginTime, DateTime? endTime, DateTime? downBeginTime, DateTime? downEndTime, List<WorkResultStatus> statuses,
        List<Guid> orgIds, List<Guid>? ids, Guid? executorId, Guid? canExecutorId, Guid? auditorId, bool? isAbnormal, bool? isMissing,
        bool? isDeferred, bool excludeArchived, CancellationToken cancellationToken = default)
    {
        // The auditor id is turned into text once because CandidateUserIds is matched against it
        // with Contains. A null id leaves the auditor filter off.
        var auditor = auditorId?.ToString();
        // keyWords matches when it appears inside the name, the instance identity or the assigned
        // person's name. orgIds drops results that have no executing department. ids applies
        // whenever it is not null, so an empty list counts nothing. executorId keeps results that
        // this user executes, while canExecutorId keeps only those where that user is not yet an
        // executor.
        var query = (await GetQueryableAsync())
            .WhereIf(!keyWords.IsNullOrWhiteSpace(), x => x.Name!.Contains(keyWords!) || x.WorkInstanceIdentity!.Contains(keyWords!) || x.AssignedPersonName!.Contains(keyWords!))
            .WhereIf(!businessType.IsNullOrWhiteSpace(), x => x.BusinessType == businessType)
            .WhereIf(!taskResultName.IsNullOrWhiteSpace(), x => x.Name!.Contains(taskResultName!))
            .WhereIf(objectInstanceId.HasValue, x => x.ObjectInstanceId == objectInstanceId)
            .WhereIf(workFlowId.HasValue, x => x.WorkFlowId == workFlowId)
            .WhereIf(workTaskId.HasValue, x => x.WorkTaskId == workTaskId)
            .WhereIf(!workInstanceIdentity.IsNullOrWhiteSpace(), x => x.WorkInstanceIdentity == workInstanceIdentity)
            .WhereIf(finishType.HasValue, x => x.FinishType == finishType)
            .WhereIf(planBeginTime.HasValue, x => x.PlanBeginTime >= planBeginTime)
            .WhereIf(planEndTime.HasValue, x => x.PlanEndTime <= planEndTime)
            .WhereIf(beginTime.HasValue, x => x.ActualStartTime >= beginTime)
            .WhereIf(endTime.HasValue, x => x.ActualStartTime <= endTime)
            .WhereIf(downBeginTime.HasValue, x => x.DownTime >= downBeginTime)
            .WhereIf(downEndTime.HasValue, x => x.DownTime <= downEndTime)
            .WhereIf(statuses is { Count: > 0 }, x => statuses.Contains(x.Status))
            .WhereIf(orgIds is { Count: > 0 }, x => x.ExecDepartmentId != null && orgIds.Contains(x.ExecDepartmentId.Value))
            .WhereIf(ids != null, x => ids!.Contains(x.Id))
            .WhereIf(executorId.HasValue, x => x.Executors.Any(e => e.ExecutorId == executorId))
            .WhereIf(canExecutorId.HasValue, x => !x.Executors.Any(e => e.ExecutorId == canExecutorId))
            .WhereIf(auditor != null, x => x.CandidateUserIds!.Contains(auditor!))
            .WhereIf(isAbnormal.HasValue, x => x.IsAbnormal == isAbnormal)
            .WhereIf(isMissing.HasValue, x => x.IsMissing == isMissing)
            .WhereIf(isDeferred.HasValue, x => x.IsDeferred == isDeferred)
            .WhereIf(excludeArchived, x => !x.IsArchive);
        return await query.CountAsync(cancellationToken);
    }

    /// <summary>
    /// Returns null both when the id is unknown and when the user is not the UserId owner, the
    /// creator or one of the executors, so callers cannot tell these cases apart. A match comes
    /// with all details loaded.
    /// </summary>
    public async Task<WorkTaskResult?> GetByIdAndUserIdAsync(Guid id, Guid userId, CancellationToken cancellationToken = default)
    {
        return await (await WithDetailsAsync())
            .FirstOrDefaultAsync(x => x.Id == id && (x.UserId == userId || x.CreatorId == userId || x.Executors.Any(e => e.ExecutorId == userId)),
                cancellationToken);
    }
}

public class EfCoreWorkResultRepository : EfCoreRepository<SopWorkDbContext, WorkResult, Guid>, IWorkResultRepository
{
    public EfCoreWorkResultRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }

    /// <summary>
    /// Callers asking for details get each work result with its items.
    /// </summary>
    public override async Task<IQueryable<WorkResult>> WithDetailsAsync()
    {
        return (await GetQueryableAsync()).Include(x => x.Items);
    }
}

public class EfCoreWorkResultItemRepository : EfCoreRepository<SopWorkDbContext, WorkResultItem, Guid>, IWorkResultItemRepository
{
    public EfCoreWorkResultItemRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}

public class EfCoreWorkExecutorRepository : EfCoreRepository<SopWorkDbContext, WorkExecutor, Guid>, IWorkExecutorRepository
{
    public EfCoreWorkExecutorRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}

public class EfCoreWorkTeamWorkerRepository : EfCoreRepository<SopWorkDbContext, WorkTeamWorker, Guid>, IWorkTeamWorkerRepository
{
    public EfCoreWorkTeamWorkerRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}

public class EfCoreWorkTaskResultAttachmentRepository : EfCoreRepository<SopWorkDbContext, WorkTaskResultAttachment, Guid>, IWorkTaskResultAttachmentRepository
{
    public EfCoreWorkTaskResultAttachmentRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}

public class EfCoreWorkTaskResultStatisticsRepository : EfCoreRepository<SopWorkDbContext, WorkTaskResultStatistics, Guid>, IWorkTaskResultStatisticsRepository
{
    public EfCoreWorkTaskResultStatisticsRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}

public class EfCoreWorkPointRepository : EfCoreRepository<SopWorkDbContext, WorkPoint, Guid>, IWorkPointRepository
{
    public EfCoreWorkPointRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
