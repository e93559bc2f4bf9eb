/*
 * Publishes a workflow by mapping the stored entity to a DTO, passing it to PublishSnapshotAsync,
 * then saving the version that call returns back onto the entity.
 */
using Jalrinix.AlertConfig.Configurations;
using Jalrinix.AlertConfig.Configurations.Dtos;
using Jalrinix.SopWork.WorkFlows.Dtos;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.WorkFlows;


public partial class WorkFlowAppService : CrudAppService<WorkFlow, WorkFlowDto, Guid, GetWorkFlowDto, CreateUpdateWorkFlowDto, CreateUpdateWorkFlowDto>, IWorkFlowAppService
{
    public async Task PublishAsync(Guid id)
    {

        var workFlow = await Repository.GetAsync(id);


        var workFlowDto = await MapToGetListOutputDtoAsync(workFlow);

        var dto = await PublishSnapshotAsync(workFlowDto);
        // The update waits until the snapshot call returns, so if that call throws, the entity is
        // left unchanged.
        workFlow.CurrentVersion = dto.CurrentVersion;



        await Repository.UpdateAsync(workFlow);
      

    }
}
