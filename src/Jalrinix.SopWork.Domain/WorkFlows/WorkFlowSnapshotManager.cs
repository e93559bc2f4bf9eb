/*
 * Adds snapshots with a tenant default and looks one up by workflow id and version label through
 * the snapshot repository. CreateAsync must run inside a tenant context if callers leave TenantId
 * empty, because that is the only place it gets filled.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SopWork.WorkFlows;

public interface IWorkFlowSnapshotManager : IDomainService
{
    Task CreateAsync(WorkFlowSnapshot snapshot);

    Task<WorkFlowSnapshot> GetByVersionAsync(Guid workFlowId, string version);
}

public class WorkFlowSnapshotManager : DomainService, IWorkFlowSnapshotManager
{
    private readonly IWorkFlowSnapshotRepository _workFlowSnapshotRepository;

    public WorkFlowSnapshotManager(IWorkFlowSnapshotRepository workFlowSnapshotRepository)
    {
        _workFlowSnapshotRepository = workFlowSnapshotRepository;
    }

    public async Task CreateAsync(WorkFlowSnapshot snapshot)
    {
        // Only a null TenantId is replaced by the current tenant's id; an id the caller already
        // set is kept.
        snapshot.TenantId ??= CurrentTenant.Id;
        await _workFlowSnapshotRepository.InsertAsync(snapshot);
    }

    public async Task<WorkFlowSnapshot> GetByVersionAsync(Guid workFlowId, string version)
    {
        // Several snapshots may share a workflow and version, so the newest CreateTime wins; if
        // none match, EntityNotFoundException is thrown with the key formatted as
        // "workFlowId:version".
        return (await _workFlowSnapshotRepository.GetQueryableAsync())
                   .Where(x => x.WorkFlowId == workFlowId && x.Version == version)
                   .OrderByDescending(x => x.CreateTime)
                   .FirstOrDefault()
               ?? throw new EntityNotFoundException(typeof(WorkFlowSnapshot), $"{workFlowId}:{version}");
    }
}
