using AutoMapper;
using Jalrinix.SopWork.BaseDatas;
using Jalrinix.SopWork.Domain.Shared.ApprovaHandlerKeys;
using Jalrinix.SopWork.WorkResults.Dtos;
using Jalrinix.SopWork.WorkResults.Models;
using Jalrinix.SopWork.Works;
using Jalrinix.SopWork.Works.Dtos;
using Jalrinix.SopWork.Works.Manager;
using Jalrinix.Utility.Helpers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Jalrinix.Basals;
using Jalrinix.Basals.BaseDatas.Dtos;
using Jalrinix.SopWork.Workteams;
using Jalrinix.SopWork.Sops;
using Jalrinix.Utility;
using Jalrinix.SopWork.Domain.Shared.Utils;
using Jalrinix.SopWork.Constants;
using Volo.Abp.Uow;
using Jalrinix.SopWork.Domain.Shared.Enums;
namespace Jalrinix.SopWork.WorkResults;

public partial class WorkTaskResultAppService : CrudAppService<
    WorkTaskResult,
    WorkTaskResultDto,
    Guid,
    GetWorkTaskResultDto,
    CreateUpdateWorkTaskResultDto,
    CreateUpdateWorkTaskResultDto>
    , IWorkTaskResultAppService
{
    protected async override Task<WorkTaskResult> MapToEntityAsync(CreateUpdateWorkTaskResultDto input)
    {
        return await base.MapToEntityAsync(input);
    }

    /// <summary>
    /// 获取队列列表列表
    /// </summary>
    /// <param name="entities"></param>
    /// <returns></returns>
    [Transactional(false)]
    protected async override Task<List<WorkTaskResultDto>> MapToGetListOutputDtosAsync(List<WorkTaskResult> entities)
    {
        var dtos = await base.MapToGetListOutputDtosAsync(entities);
        var statListModels = await _workTaskResultManager.GetStatsForListAsync(entities.Select(x => x.Id));
        var baseDatasForDeviceState = await GetbaseDataOfDeviceStates();

        foreach (var dto in dtos)
        {
            var wsDto = statListModels.FirstOrDefault(x => x.WorkTaskResultId == dto.Id);
            dto.WorksCount = wsDto?.WorksCount ?? 0;
            dto.StopDeviceCount = wsDto?.StopDeviceCount ?? 0;
            await SetOutputDtoForGetListAsync(dto, baseDatasForDeviceState);
        }

        return dtos;
    }

    protected async override Task<WorkTaskResultDto> MapToGetOutputDtoAsync(WorkTaskResult entity)
    {
        var dto = await base.MapToGetOutputDtoAsync(entity);
        var baseDatasForDeviceState = (await _baseDataAppService.GetListByCategoryAsync(new GetListByCategoryInput { Category = "DeviceState" })).Items.SelectMany(x => x.Children).ToList();
        return await SortAsync(dto, baseDatasForDeviceState);

    }


    /// <summary>
    ///  参与任务
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    /// <exception cref="UserFriendlyException"></exception>
    public async Task ParticipateAsync(ParticipateInput input)
    {
        var result = await _workTaskResultRepository.GetAsync(input.WorkTaskResultId);
        if (result.Status > WorkTaskResultStatus.NotStart) throw new UserFriendlyException(message: "该任务当前无法参与！", code: null, details: null, innerException: null);

        if (result.TaskType == WorkTaskType.SingleOrderTask)
        {
            var executor = result.Executors.FirstOrDefault(x => x.ExecutorId == input.ExecutorId);
            if (executor is null)
            {
                executor = new WorkExecutor(GuidGenerator.Create())
                {
                    WorkTaskId = result.WorkTaskId,
                    WorkTaskResultId = result.Id,
                    ExecutorId = input.ExecutorId,
                    ExecutorName = input.ExecutorName,
                    FinishType = result.FinishType
                };

                await _workExecutorRepository.InsertAsync(executor);
            }
        }
        else
        {
            throw new UserFriendlyException(message: "该任务为单人抢单任务，无法参与！", code: null, details: null, innerException: null);
        }
    }

}
