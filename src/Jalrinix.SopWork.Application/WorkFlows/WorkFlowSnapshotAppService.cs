/*
 * Serves workflow snapshots to the application layer on top of ABP's CrudAppService, which
 * supplies create, update, get and delete. Listing uses the snapshot repository's own filtered
 * query and count, while single-snapshot reads come from the manager (by version) or the
 * repository (latest), and each result is mapped to WorkFlowSnapshotDto.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Jalrinix.SopWork.WorkFlows.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using System.Threading.Tasks;
using Volo.Abp;

namespace Jalrinix.SopWork.WorkFlows
{
    /// <summary>
    /// Callers must be authenticated, and ABP does not expose this service as an automatic remote
    /// API.
    /// </summary>
    [Authorize]
    [RemoteService(IsEnabled = false)]
    public class WorkFlowSnapshotAppService : 
        CrudAppService<WorkFlowSnapshot, WorkFlowSnapshotDto, Guid, GetWorkFlowSnapshotDto, CreateUpdateWorkFlowSnapshotDto, CreateUpdateWorkFlowSnapshotDto>, 
        IWorkFlowSnapshotAppService
    {
        private readonly IWorkFlowSnapshotManager _workFlowSnapshotManager;
        /// <summary>
        /// Held as the specific repository type, because the filtered list, count and latest
        /// queries are not on the generic repository the base class keeps.
        /// </summary>
        private readonly IWorkFlowSnapshotRepository _repository;

        public WorkFlowSnapshotAppService(IWorkFlowSnapshotManager workFlowSnapshotManager, IWorkFlowSnapshotRepository repository) : base(repository)
        {
            _workFlowSnapshotManager = workFlowSnapshotManager;
            _repository = repository;

        }

        /// <summary>
        /// 删除流程快照
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override async Task DeleteAsync(Guid id)
        {
            // Only delegates to the base delete.
            await base.DeleteAsync(id).ConfigureAwait(false);
        }
        public override async Task<PagedResultDto<WorkFlowSnapshotDto>> GetListAsync(GetWorkFlowSnapshotDto input)
        {

            // Filters are passed by position, so their order must match the repository method's
            // parameter order; SkipCount and MaxResultCount select the page.
            var list = await _repository.GetListAsync(
                input.KeyWords, input.ParentId, input.WorkFlowId,input.DepartmentId, input.BusinessType,
                input.IsLatest, input.IncludeSnapshot, input.SkipCount, input.MaxResultCount).ConfigureAwait(false);
            // Uses the same filters without paging, so totalCount covers every match rather than
            // just this page.
            var totalCount = await _repository.GetCountAsync(input.KeyWords, input.ParentId, input.WorkFlowId,
                input.DepartmentId,input.BusinessType, input.IsLatest, input.IncludeSnapshot).ConfigureAwait(false);
            var dto = await MapToGetListOutputDtosAsync(list).ConfigureAwait(false);

            return new PagedResultDto<WorkFlowSnapshotDto>(totalCount, dto);
        }
        /// <summary>
        /// 根据版本号,获得流程的快照信息.
        /// </summary>
        /// <param name="workFlowId"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public async Task<WorkFlowSnapshotDto> GetByVersionAsync(Guid workFlowId, string version)
        {
            // Goes through the manager, unlike the latest-version lookup below, which queries the
            // repository directly.
            var data = await _workFlowSnapshotManager.GetByVersionAsync(workFlowId, version).ConfigureAwait(false);
            return await MapToGetListOutputDtoAsync(data).ConfigureAwait(false);
        }
        /// <summary>
        /// 获取指定流程的最后一个发布版本(完整信息)
        /// </summary>
        /// <param name="workFlowId"></param>
        /// <returns></returns>
        public async Task<WorkFlowSnapshotDto> GetLatestVersionAsync(Guid workFlowId)
        {
            var data = await _repository.GetLatestAsync(workFlowId).ConfigureAwait(false);
            return await MapToGetListOutputDtoAsync(data).ConfigureAwait(false);
        }
    }
}
