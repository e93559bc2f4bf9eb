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
    public async Task<WorkFlowDto> PublishSnapshotAsync(WorkFlowDto workFlowDto)
    {
        // 计算版本号
        int version = await _workFlowSnapshotRepository.CountAsync(x => x.WorkFlowId == workFlowDto.Id);
        string strVer = $"v.{version + 1}";
        workFlowDto.CurrentVersion = strVer;


        workFlowDto = await AutoSortNumAsync(workFlowDto);

        foreach (var work in workFlowDto.Works)
        {
            foreach (var item in work.Items)
            {

                // 添加关联的报警配置
                item.AlertConfigurations = (await _alertConfigurationAppService.GetListByGroupNameAsync(new GetListByGroupNameRequestDto()
                {
                    GroupName = item.Id.ToString(),
                    IsEnabled = true
                })).Items.ToList();



            }
        }
        var workFlowSnapshot = new WorkFlowSnapshot(GuidGenerator.Create())
        {
            ParentId = workFlowDto.ParentId,
            WorkFlowId = workFlowDto.Id,
            FlowName = workFlowDto.FlowName,
            Description = workFlowDto.Description,
            DepartmentId = workFlowDto.DepartmentId,
            DepartmentName = workFlowDto.DepartmentName,
            Version = strVer,
            Snapshot = _jsonSerializer.Serialize(workFlowDto),
            Remark = workFlowDto.Remark,
            CreateTime = DateTime.Now
        };
        await _workFlowSnapshotManager.CreateAsync(workFlowSnapshot);

    
        return workFlowDto;

    }

    public async Task PublishAsync(Guid id)
    {

        var workFlow = await Repository.GetAsync(id);


        var workFlowDto = await MapToGetListOutputDtoAsync(workFlow);

        var dto = await PublishSnapshotAsync(workFlowDto);
        workFlow.CurrentVersion = dto.CurrentVersion;



        await Repository.UpdateAsync(workFlow);
      

    }
}
