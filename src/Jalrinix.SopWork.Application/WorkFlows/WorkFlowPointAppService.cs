/*
 * Serves workflow points through ABP's CrudAppService, overriding list filtering, create, update,
 * delete and single get, and adding batch reordering. On create, a point with no SortNum is placed
 * after the workflow's existing points. Deletion goes through the parent workflow, so the point
 * and the works tied to it are removed together. Reordering moves one point before or after
 * another and renumbers every point of that workflow from zero.
 */
using System;
using System.Linq;
using Jalrinix.SopWork.WorkFlows.Dtos;
using System.Threading.Tasks;

using Jalrinix.SopWork.Works;
using Jalrinix.SopWork.Works.Dtos;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.WorkFlows
{
    /// <summary>
    /// AppService:工作流节点
    /// </summary>
    [RemoteService(IsEnabled = false)]
    [Authorize]
    public class WorkFlowPointAppService : CrudAppService<WorkFlowPoint, WorkFlowPointDto, Guid, GetWorkFlowPointDto, CreateUpdateWorkFlowPointDto, CreateUpdateWorkFlowPointDto>, IWorkFlowPointAppService
    {
        /// <summary>
        /// Used only by DeleteAsync, to load the parent workflow and save it after removing the
        /// point and its works.
        /// </summary>
        private readonly IWorkFlowRepository _workFlowRepository;
        /// <summary>
        /// The same repository is also passed to the base class, so Repository and this field point
        /// to one instance.
        /// </summary>
        private readonly IWorkFlowPointRepository _workFlowPointRepository;

        public WorkFlowPointAppService(IWorkFlowRepository workFlowRepository, IWorkFlowPointRepository workFlowPointRepository) : base(workFlowPointRepository)
        {
            _workFlowRepository = workFlowRepository;
            _workFlowPointRepository = workFlowPointRepository;
        }

        /// <summary>
        /// 动态where生成
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected async override Task<IQueryable<WorkFlowPoint>> CreateFilteredQueryAsync(GetWorkFlowPointDto input)
        {
            // Each WhereIf adds its predicate only when that input is set. PointCode and PointName
            // must match exactly, while KeyWords matches a substring of either code or name.
            var dataFilter = await base.CreateFilteredQueryAsync(input);
            dataFilter = dataFilter
            .WhereIf(input.WorkFlowId != null, x => x.WorkFlowId == input.WorkFlowId )
            .WhereIf(!input.PointCode.IsNullOrEmpty(), x => x.PointCode == input.PointCode )
            .WhereIf(!input.PointName.IsNullOrEmpty(), x => x.PointName == input.PointName )
            .WhereIf(!input.KeyWords.IsNullOrWhiteSpace(), x => x.PointCode.Contains(input.KeyWords) || x.PointName.Contains(input.KeyWords))
            ;
            return dataFilter;
        }

        /// <summary>
        /// 添加时的处理
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected async override Task<WorkFlowPoint> MapToEntityAsync(CreateUpdateWorkFlowPointDto input)
        {
            var point = await base.MapToEntityAsync(input);
            // Only CreateAsync calls this one-argument overload. UpdateAsync uses the two-argument
            // overload, so an update never fills in SortNum.
            if (point.SortNum == null)
            {
                // If the workflow's highest SortNum is 4, the new point gets 5. If the workflow
                // has no points yet, it gets 0.
                point.SortNum = await GetMaxSort(point.WorkFlowId);
            }

            return point;
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async override Task<WorkFlowPointDto> CreateAsync(CreateUpdateWorkFlowPointDto input)
        {
            await CheckCreatePolicyAsync();

            var entity = await MapToEntityAsync(input);

            TryToSetTenantId(entity);

            // autoSave writes the row before the output DTO is mapped.
            await Repository.InsertAsync(entity, autoSave: true);

            return await MapToGetOutputDtoAsync(entity);
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public async override Task<WorkFlowPointDto> UpdateAsync(Guid id, CreateUpdateWorkFlowPointDto input)
        {
            await CheckUpdatePolicyAsync();

            var entity = await GetEntityByIdAsync(id);
            // Maps the input onto the loaded entity in place. A null SortNum in the input is kept
            // as null here.
            await MapToEntityAsync(input, entity);

            await Repository.UpdateAsync(entity, autoSave: true);

            return await MapToGetOutputDtoAsync(entity);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override async Task DeleteAsync(Guid id)
        {
            // The point is read first only to learn its WorkFlowId. Both GetAsync calls fail if
            // the record does not exist.
            var point = await _workFlowPointRepository.GetAsync(id);
            var workflow = await _workFlowRepository.GetAsync(point.WorkFlowId);
            //删除节点
            workflow.Points.RemoveAll(p => p.Id == id);

            //删除作业
            workflow.Works.RemoveAll(p => p.WorkFlowPointId == id);

            // Saving the parent workflow persists both removals from its Points and Works
            // collections.
            await _workFlowRepository.UpdateAsync(workflow, autoSave: true);
        }

        /// <summary>
        /// 单条查询
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override async Task<WorkFlowPointDto> GetAsync(Guid id)
        {
            return await base.GetAsync(id);
        }

        /// <summary>
        /// 获取工作流节点中排序数值
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private async Task<int?> GetMaxSort(Guid id)
        {
            var sortNum = (await Repository.GetQueryableAsync()).Where(s => s.WorkFlowId == id)
                .Max(s => s.SortNum);

            // Max over nullable SortNum yields null when no point has a value, which maps to 0.
            // Otherwise the result is max plus one.
            return sortNum == null ? 0 : sortNum + 1;
        }

        /// <summary>
        /// 批量更新排序
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task UpdateBatchSortAsync(Guid id, UpdateBatchSortDto dto)
        {
            var target = await Repository.GetAsync(dto.TargetId);
            var source = await Repository.GetAsync(dto.SourceId);
            // Lists the workflow's points in their current SortNum order, the order the moved
            // point is inserted into.
            var points = (await Repository.GetQueryableAsync()).Where(x => x.WorkFlowId == id).OrderBy(x => x.SortNum).ToList();
            // Position 0 skips the move and only renumbers. A positive value inserts the source
            // after the target, a negative one before it. With A,B,C,D, source A, target C and
            // Position 1, removing A leaves B,C,D; C is at index 1, so A goes to index 2, giving
            // B,C,A,D.
            if (dto.Position != 0)
            {
                //移除元素
                points.RemoveAll(x => x.Id == dto.SourceId);
                //先添加元素
                points.Insert(points.IndexOf(target) + (dto.Position > 0 ? 1 : 0), source);
            }

            //赋值sortNum
            for (int i = 0; i < points.Count; i++)
            {
                // Renumbers to contiguous values 0..n-1, which also closes gaps and duplicates in
                // the old numbers.
                points[i].SortNum = i;
            }

            // No autoSave is passed here, unlike in CreateAsync and UpdateAsync.
            await Repository.UpdateManyAsync(points);


        }
    }
}
