/*
 * Repositories for workflows, their points and published snapshots. Only the snapshot repository
 * adds filtered paging, a matching count and a lookup of a flow's latest published snapshot.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.WorkFlows;

public interface IWorkFlowRepository : IRepository<WorkFlow, Guid>
{
}

public interface IWorkFlowPointRepository : IRepository<WorkFlowPoint, Guid>
{
}

public interface IWorkFlowSnapshotRepository : IRepository<WorkFlowSnapshot, Guid>
{
    /// <summary>
    /// Shares its filter parameters with GetCountAsync, so one page and its total can be fetched
    /// under the same filters. Paging is applied through skipCount and maxResultCount.
    /// </summary>
    Task<List<WorkFlowSnapshot>> GetListAsync(string? keyWords, Guid? parentId, Guid? workFlowId, Guid? departmentId,
        string? businessType, bool? isLatest, bool includeSnapshot, int skipCount, int maxResultCount);

    Task<int> GetCountAsync(string? keyWords, Guid? parentId, Guid? workFlowId, Guid? departmentId,
        string? businessType, bool? isLatest, bool includeSnapshot);

    /// <summary>
    /// 获取流程最后发布的快照
    /// </summary>
    Task<WorkFlowSnapshot> GetLatestAsync(Guid workFlowId);
}
