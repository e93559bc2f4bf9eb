/*
 * Holds EF Core repositories for workflows, workflow points and workflow snapshots; only the
 * snapshot repository adds queries. Listing and counting share GetFilteredQueryAsync, so one set
 * of filters gives matching page contents and totals. GetLatestAsync returns the snapshot with the
 * newest CreateTime for one workflow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.SopWork.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Jalrinix.SopWork.WorkFlows;

public class EfCoreWorkFlowRepository : EfCoreRepository<SopWorkDbContext, WorkFlow, Guid>, IWorkFlowRepository
{
    public EfCoreWorkFlowRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}

public class EfCoreWorkFlowPointRepository : EfCoreRepository<SopWorkDbContext, WorkFlowPoint, Guid>, IWorkFlowPointRepository
{
    public EfCoreWorkFlowPointRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}

public class EfCoreWorkFlowSnapshotRepository : EfCoreRepository<SopWorkDbContext, WorkFlowSnapshot, Guid>, IWorkFlowSnapshotRepository
{
    public EfCoreWorkFlowSnapshotRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }

    public async Task<List<WorkFlowSnapshot>> GetListAsync(string? keyWords, Guid? parentId, Guid? workFlowId, Guid? departmentId,
        string? businessType, bool? isLatest, bool includeSnapshot, int skipCount, int maxResultCount)
    {
        // AsNoTracking means clearing Snapshot below changes only the returned objects and is
        // never saved back. Results are ordered newest first and then paged, so skip 20 with take
        // 10 returns rows 21 to 30.
        var list = await (await GetFilteredQueryAsync(keyWords, parentId, workFlowId, departmentId, businessType, isLatest))
            .AsNoTracking()
            .OrderByDescending(x => x.CreateTime)
            .Skip(skipCount).Take(maxResultCount)
            .ToListAsync();
        // Drops the JSON body from each returned row so the listing stays small when callers only
        // need the metadata.
        if (!includeSnapshot)
        {
            list.ForEach(x => x.Snapshot = null);
        }

        return list;
    }

    public async Task<int> GetCountAsync(string? keyWords, Guid? parentId, Guid? workFlowId, Guid? departmentId,
        string? businessType, bool? isLatest, bool includeSnapshot)
    {
        // Applies the same filters as the list but no paging, so it returns the total for the
        // pager.
        return await (await GetFilteredQueryAsync(keyWords, parentId, workFlowId, departmentId, businessType, isLatest)).CountAsync();
    }

    public async Task<WorkFlowSnapshot> GetLatestAsync(Guid workFlowId)
    {
        // Throws EntityNotFoundException keyed by the workflow id when that workflow has no
        // snapshot.
        return await (await GetQueryableAsync()).Where(x => x.WorkFlowId == workFlowId)
                   .OrderByDescending(x => x.CreateTime)
                   .FirstOrDefaultAsync()
               ?? throw new EntityNotFoundException(typeof(WorkFlowSnapshot), workFlowId);
    }

    private async Task<IQueryable<WorkFlowSnapshot>> GetFilteredQueryAsync(string? keyWords, Guid? parentId, Guid? workFlowId,
        Guid? departmentId, string? businessType, bool? isLatest)
    {
        var query = await GetQueryableAsync();
        // Each filter applies only when its argument is present, and isLatest false filters
        // nothing. Keywords match a substring of the name, version or description. isLatest keeps
        // snapshots that have no newer snapshot of the same workflow: with snapshots at 9:00 and
        // 10:00, only the 10:00 one remains, and snapshots tied on the newest CreateTime all
        // remain.
        return query
            .WhereIf(!keyWords.IsNullOrWhiteSpace(), x => x.FlowName.Contains(keyWords!) || x.Version.Contains(keyWords!) || x.Description.Contains(keyWords!))
            .WhereIf(parentId != null, x => x.ParentId == parentId)
            .WhereIf(workFlowId != null, x => x.WorkFlowId == workFlowId)
            .WhereIf(departmentId != null, x => x.DepartmentId == departmentId)
            .WhereIf(!businessType.IsNullOrWhiteSpace(), x => x.BusinessType == businessType)
            .WhereIf(isLatest == true, x => !query.Any(y => y.WorkFlowId == x.WorkFlowId && y.CreateTime > x.CreateTime));
    }
}
