/*
 * Inspection flow service. It offers ABP CRUD plus creation from CreateWorkFlowDto, editing
 * located by flow code, snapshot publishing and lookup by version, bulk work generation, device
 * sync and work submission.
 */
using System;
using System.Threading.Tasks;
using Jalrinix.SopWork.WorkFlows.Dtos;
using Jalrinix.SopWork.Works.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.SopWork.WorkFlows;

public interface IWorkFlowAppService : ICrudAppService<WorkFlowDto, Guid, GetWorkFlowDto, CreateUpdateWorkFlowDto>
{
    Task<WorkFlowDto> CreateWorkFlowAsync(CreateWorkFlowDto input);
    /// <summary>
    /// This method overloads the CRUD CreateAsync by parameter type; a call that passes
    /// CreateUpdateWorkFlowDto binds to the inherited method instead.
    /// </summary>
    Task<WorkFlowDto> CreateAsync(CreateWorkFlowDto input);
    /// <summary>
    /// EditAsync returns the WorkFlow type rather than a DTO.
    /// </summary>
    Task<WorkFlow> EditAsync(CreateUpdateWorkFlowDto input);
    Task PublishSnapshotAsync(Guid id);
    Task PublishAsync(Guid id);
    Task<WorkFlowDto> GetSnapshotAsync(Guid id, string version);
    Task BatchWorkAsync(Guid id, WorkBatchDto dto);
    Task CreateWorksAsync(Guid id, WorkBatchDto dto);
    Task BatchModelWorkAsync(Guid id, BatchModelWorkDto dto);
    Task BatchCreateWorkFlowByDto(Guid id, BatchModelWorkDto dto);
    Task<WorkDto> SyncWorkFromDeviceAsync(Guid workId);
    Task<WorkDto> SyncFromDeviceAsync(Guid workId);
    /// <summary>
    /// Both submit methods take SubmitWorkDto and return WorkDto.
    /// </summary>
    Task<WorkDto> SubmitWorkData(SubmitWorkDto dto);
    Task<WorkDto> SubmitWork(SubmitWorkDto dto);
    Task BatchModelWorkOrderAsync(BatchModelWorkDto dto, Guid id);
}

public interface IWorkFlowPointAppService : ICrudAppService<WorkFlowPointDto, Guid, GetWorkFlowPointDto, CreateUpdateWorkFlowPointDto>
{
    Task UpdateBatchSortAsync(Guid id, UpdateBatchSortDto dto);
}

public interface IWorkFlowSnapshotAppService : ICrudAppService<WorkFlowSnapshotDto, Guid, GetWorkFlowSnapshotDto, CreateUpdateWorkFlowSnapshotDto>
{
    Task<WorkFlowSnapshotDto> GetByVersionAsync(Guid workFlowId, string version);
    Task<WorkFlowSnapshotDto> GetLatestVersionAsync(Guid workFlowId);
}
