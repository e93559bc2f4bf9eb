/*
 * Provides create, read, update and delete for work task results, and enriches each single-result
 * output before it is returned. Create and update map the input to an entity and save it at once.
 * The same entity is then turned into an output DTO, which picks up the cached work task, lists
 * sorted by SortNum, device state names from base data, process tasks when the result is
 * completed, cached statistics and the executors. Deletion is handed to the domain manager. Two
 * distributed caches are shared by these paths: work tasks and statistics, both keyed by the id's
 * string form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalrinix.AbpFlowable.Dtos;
using Jalrinix.AbpFlowable.Process;
using Jalrinix.AbpFlowable.Process.Dtos;
using Jalrinix.AbpFlowable.ProcessInstances;
using Jalrinix.AbpFlowable.ProcessInstances.Dtos;
using Jalrinix.Basals.BaseDatas;
using Jalrinix.Basals.BaseDatas.Dtos;
using Jalrinix.SopWork.WorkFlows;
using Jalrinix.SopWork.WorkResults.Dtos;
using Jalrinix.SopWork.WorkTasks;
using Jalrinix.SopWork.WorkTasks.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Caching.Distributed;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;
using Volo.Abp.DistributedLocking;
using Volo.Abp.EventBus.Local;
using Volo.Abp.Json;
using Volo.Abp.Security.Claims;
using Volo.Abp.SettingManagement;
using Volo.Abp.Users;

namespace Jalrinix.SopWork.WorkResults
{
    /// <summary>
    /// 工作结果服务
    /// </summary>
    [Authorize]
    [RemoteService(IsEnabled = false)]
    public partial class WorkTaskResultAppService :
        CrudAppService<
            WorkTaskResult,
            WorkTaskResultDto,
            Guid,
            GetWorkTaskResultDto,
            CreateUpdateWorkTaskResultDto,
            CreateUpdateWorkTaskResultDto>,
        IWorkTaskResultAppService
    {
        private readonly IWorkTaskResultRepository _workTaskResultRepository;
        private readonly IWorkTaskResultStatisticsRepository _workTaskResultStatisticsRepository;
        /// <summary>
        /// Holds statistics per work task result, keyed by the result id as a string.
        /// </summary>
        private readonly IDistributedCache<WorkTaskResultStatisticsDto> _workTaskResultStatisticsCache;
        private readonly IWorkResultRepository _workResultRepository;
        private readonly IWorkExecutorRepository _workExecutorRepository;
        private readonly IWorkTeamWorkerRepository _workTeamWorkerRepository;
        private readonly IWorkTaskResultAttachmentRepository _workTaskResultAttachmentRepository;
        private readonly IWorkTaskRepository _workTaskRepository;
        private readonly IWorkFlowSnapshotRepository _workFlowSnapshotRepository;
        private readonly IProcessInstanceAppService _processInstanceAppService;
        private readonly IBaseDataAppService _baseDataAppService;
        private readonly DataPipeline.Application.Contracts.OrgaizationUnits.IHdOrganizationUnitLookupAppService _hdOrganizationUnitLookupAppService;
        private readonly IJsonSerializer _jsonSerializer;
        private readonly IAbpDistributedLock _distributedLock;
        private readonly IWorkTaskResultDapperRepository _workTaskResultDapperRepository;
        private readonly IWorkTaskResultManager _workTaskResultManager;
        /// <summary>
        /// 设置管理器
        /// </summary>
        ISettingManager SettingManager { get; }

        /// <summary>
        /// 工具类
        /// </summary>
        protected WorkTaskResultWorkFlowHelper WorkTaskResultWorkFlowHelper => LazyServiceProvider.LazyGetRequiredService<WorkTaskResultWorkFlowHelper>();

        /// <summary>
        /// 工作任务缓存
        /// </summary>
        protected IDistributedCache<WorkTaskDto> WorkTaskCache { get; }

        /// <summary>
        /// 本地事件总线
        /// </summary>
        public ILocalEventBus LocalEventBus { get; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WorkTaskResultAppService(
            ILocalEventBus localEventBus,
            IWorkTaskResultRepository workTaskResultRepository,
            IWorkTaskResultManager workTaskResultManager,
            IWorkTaskResultDapperRepository workTaskResultDapperRepository,
            IWorkTaskResultStatisticsRepository workTaskResultStatisticsRepository,
            IDistributedCache<WorkTaskResultStatisticsDto> workTaskResultStatisticsCache,
            IWorkResultRepository workResultRepository,
            IWorkExecutorRepository workExecutorRepository,
            IWorkTeamWorkerRepository workTeamWorkerRepository,
            IWorkTaskResultAttachmentRepository workTaskResultAttachmentRepository,
            IWorkTaskRepository workTaskRepository,
            IWorkFlowSnapshotRepository workFlowSnapshotRepository,
            IProcessInstanceAppService processInstanceAppService,
            IBaseDataAppService baseDataAppService,
            DataPipeline.Application.Contracts.OrgaizationUnits.IHdOrganizationUnitLookupAppService hdOrganizationUnitLookupAppService,
            IJsonSerializer jsonSerializer,
            ISettingManager settingManager,
            IAbpDistributedLock distributedLock,
            IDistributedCache<WorkTaskDto> workTaskCache)
            : base(workTaskResultRepository)
        {
            LocalEventBus = localEventBus;
            _workTaskResultRepository = workTaskResultRepository;
            _workTaskResultDapperRepository = workTaskResultDapperRepository;
            _workTaskResultManager = workTaskResultManager;
            _workTaskResultStatisticsRepository = workTaskResultStatisticsRepository;
            _workTaskResultStatisticsCache = workTaskResultStatisticsCache;
            _workResultRepository = workResultRepository;
            _workExecutorRepository = workExecutorRepository;
            _workTeamWorkerRepository = workTeamWorkerRepository;
            _workTaskResultAttachmentRepository = workTaskResultAttachmentRepository;
            _workTaskRepository = workTaskRepository;
            _workFlowSnapshotRepository = workFlowSnapshotRepository;
            _processInstanceAppService = processInstanceAppService;
            _baseDataAppService = baseDataAppService;
            _hdOrganizationUnitLookupAppService = hdOrganizationUnitLookupAppService;
            _jsonSerializer = jsonSerializer;
            SettingManager = settingManager;
            _distributedLock = distributedLock;
            WorkTaskCache = workTaskCache;
        }

        /// <inheritdoc />
        protected override async Task<WorkTaskResult> MapToEntityAsync(CreateUpdateWorkTaskResultDto input)
        {
            //设置巡检任务归档
            await _workTaskResultManager.SetIsArchiveAsync(input);
            // The archive step runs first, so anything the manager sets on the input is carried
            // into the base mapping.
            var result = await base.MapToEntityAsync(input);
            // Executors and the start and end numbers are copied by hand after the object mapper
            // runs. Their values here win over anything the mapper produced.
            result.WorkExecutors = input.Executors;

            result.StartNumber = input.StartNumber;
            result.EndNumber = input.EndNumber;
            return result;
        }

        public async Task<WorkTaskResultStatisticsDto> GetWorkTaskResultStatisticsAsync(Guid workTaskResultId)
        {
            // On a cache miss, the factory reads the statistics row and maps it. When no row
            // exists, the factory yields null, so callers can receive null statistics.
            return await _workTaskResultStatisticsCache.GetOrAddAsync(
                workTaskResultId.ToString(),
                async () =>
                {
                    // Matches on WorkTaskResultId rather than the statistics row's own key.
                    var workTaskResultStatistics = await _workTaskResultStatisticsRepository.FindAsync(x => x.WorkTaskResultId == workTaskResultId);

                    return workTaskResultStatistics != null ? ObjectMapper.Map<WorkTaskResultStatistics, WorkTaskResultStatisticsDto>(workTaskResultStatistics) : null!;
                }
            );
        }

        private async Task<List<WorkExecutorDto>> GetWorkExecutorsAsync(Guid workTaskResultId)
        {
            // Unlike statistics and work tasks, executors are read from the repository on every
            // call and are not cached.
            var workExecutors = await _workExecutorRepository.GetListAsync(x => x.WorkTaskResultId == workTaskResultId);
            return ObjectMapper.Map<List<WorkExecutor>, List<WorkExecutorDto>>(workExecutors);
        }

        /// <inheritdoc />
        protected override async Task<WorkTaskResultDto> MapToGetListOutputDtoAsync(WorkTaskResult entity)
        {
            // List outputs get only the base mapping. The sorting and lookups in
            // SetOutputDtoForGetListAsync apply to single-result outputs.
            return await base.MapToGetListOutputDtoAsync(entity);
        }

        /// <summary>
        /// 排序、流程任务、统计信息和执行人
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="deviceStates"></param>
        protected virtual async Task SetOutputDtoForGetListAsync(WorkTaskResultDto dto, List<BaseDataDto>? deviceStates = null)
        {
            // Device states are fetched only when the caller passes none. A caller filling many
            // DTOs can load the list once and pass it in to avoid repeated lookups.
            deviceStates ??= await GetBaseDataOfDeviceStatesAsync();
            // SortAsync changes the DTO in place, so its return value is not needed here.
            await SortAsync(dto, deviceStates);
            // Process tasks are looked up only for completed results, with the result id as a
            // string. For other statuses, ProcessTaskDtos keeps whatever the mapping gave it.
            if (dto.Status == WorkResultStatus.Completed)
            {
                var flowablePagedDto = await _processInstanceAppService.GetProcessTaskList(dto.Id.ToString());
                dto.ProcessTaskDtos = flowablePagedDto.Data;
            }

            dto.WorkTaskResultStatistics = await GetWorkTaskResultStatisticsAsync(dto.Id);
            dto.Executors = await GetWorkExecutorsAsync(dto.Id);
        }

        /// <summary>
        /// 获取基础数据
        /// </summary>
        /// <param name="id"></param>
        protected virtual async Task<BaseDataDto?> FindBaseDataAsync(Guid id)
        {
            return await _baseDataAppService.FindAsync(id);
        }

        private async Task<List<BaseDataDto>> GetBaseDataOfDeviceStatesAsync()
        {
            // Flattens the category's items into their children. For example, one item with
            // children A and B yields [A, B]. The top-level items themselves are not in the list,
            // so only child ids can match a work's ResultStatusId.
            return (await _baseDataAppService.GetListByCategoryAsync(new GetListByCategoryInput { Category = "DeviceState" })).Items.SelectMany(x => x.Children).ToList();
        }

        /// <inheritdoc />
        protected override async Task<WorkTaskResultDto> MapToGetOutputDtoAsync(WorkTaskResult entity)
        {
            var result = await base.MapToGetOutputDtoAsync(entity);

            // Passes no device states, so each single-result mapping fetches the DeviceState
            // category again.
            await SetOutputDtoForGetListAsync(result);
            return result;
        }

        public async Task<WorkTaskDto> GetWorkTaskAsync(Guid id)
        {
            // Shares the WorkTaskDto cache keyed by the id's string. When the task does not exist,
            // the factory yields null.
            return await WorkTaskCache.GetOrAddAsync(
                id.ToString(),
                async () =>
                {
                    var workTask = await _workTaskRepository.FindAsync(id);
                    return workTask != null ? ObjectMapper.Map<WorkTask, WorkTaskDto>(workTask) : null!;
                }
            );
        }

        private async Task<WorkTaskResultDto> SortAsync(
            WorkTaskResultDto dto,
            List<BaseDataDto> deviceStates)
        {
            // The work task is attached only when the result refers to one. Otherwise WorkTask
            // keeps its mapped value.
            if (dto.WorkTaskId != null)
            {
                dto.WorkTask = await GetWorkTaskAsync(dto.WorkTaskId.Value);
            }

            //排序
            if (!dto.Points.IsNullOrEmpty())
            {
                // OrderBy is a stable sort, so entries with equal SortNum keep their original
                // order. For example, SortNum values 2, 1, 2 come out as 1, then the two 2s in
                // their original order.
                dto.Points = dto.Points.OrderBy(x => x.SortNum).ToList();
            }

            if (!dto.Works.IsNullOrEmpty())
            {
                dto.Works = dto.Works.OrderBy(x => x.SortNum).ToList();

                //处理巡检设备状态
                foreach (var work in dto.Works)
                {
                    // Works without a status id keep their mapped name and value.
                    if (work.ResultStatusId != null)
                    {
                        // When the id is not among the flattened device states, both
                        // ResultStatusName and ResultStatusValue become null.
                        var baseDataDto = deviceStates.FirstOrDefault(x => x.Id == work.ResultStatusId.Value);
                        work.ResultStatusName = baseDataDto?.Name;
                        work.ResultStatusValue = baseDataDto?.Value;
                    }

                    if (!work.Items.IsNullOrEmpty())
                    {
                        // Items are sorted inside each work, after the works themselves are
                        // sorted.
                        work.Items = work.Items.OrderBy(x => x.SortNum).ToList();
                    }
                }
            }

            // Returns the same DTO it was given, now changed.
            return dto;
        }

        /// <inheritdoc />
        public override async Task<WorkTaskResultDto> CreateAsync(CreateUpdateWorkTaskResultDto input)
        {
            // Order matters here: check the policy, map (which includes the archive step), set the
            // tenant, then insert. The tenant is set after mapping so that it lands on the final
            // entity.
            await CheckCreatePolicyAsync();
            var entity = await MapToEntityAsync(input);
            TryToSetTenantId(entity);
            // autoSave true saves at once, before the output mapping queries statistics and
            // executors by the new id.
            await Repository.InsertAsync(entity, true);
            return await MapToGetOutputDtoAsync(entity);
        }

        /// <inheritdoc />
        public override async Task<WorkTaskResultDto> UpdateAsync(Guid id, CreateUpdateWorkTaskResultDto input)
        {
            await CheckUpdatePolicyAsync();
            var entity = await GetEntityByIdAsync(id);
            // This two-argument call is the base class's overload. The archive step and the manual
            // copying of executors and start and end numbers in the single-argument override do
            // not run on update.
            await MapToEntityAsync(input, entity);
            // The update is saved at once, so the output mapping that follows reads the stored
            // state.
            await Repository.UpdateAsync(entity, autoSave: true);
            return await MapToGetOutputDtoAsync(entity);
        }

        /// <summary>
        /// 当id不为Guid时需手动重写 CheckDeletePolicyAsync
        /// </summary>
        /// <param name="id">巡检工作结果Id</param>
        /// <returns></returns>
        public override async Task DeleteAsync(Guid id)
        {
            // Only the delete permission is checked here. The removal itself goes through the
            // manager rather than the base repository delete.
            await CheckDeletePolicyAsync();
            //删除巡检工作
            await _workTaskResultManager.DeleteAsync(id);
        }

        /// <inheritdoc />
        public override async Task<WorkTaskResultDto> GetAsync(Guid id)
        {
            // Loads the entity by id and returns the fully enriched output, the same shape that
            // create and update return.
            var result = await GetEntityByIdAsync(id);
            return await MapToGetOutputDtoAsync(result);
        }
    }
}
