/*
 * Completes the list output for work task results: the base mapper turns entities into DTOs, then
 * statistics for all entity ids and device-state base data are each fetched once. Each DTO then
 * gets its counts and is passed, with that shared base data, to SetOutputDtoForGetListAsync.
 */
using AutoMapper;
using Jalrinix.SopWork.WorkResults.Dtos;
using Jalrinix.SopWork.WorkResults.Models;
using Jalrinix.SopWork.Works;
using Jalrinix.SopWork.Works.Dtos;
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
using Jalrinix.Utility;
using Volo.Abp.Uow;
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
    /// <summary>
    /// 获取队列列表列表
    /// </summary>
    /// <param name="entities"></param>
    /// <returns></returns>
    protected async override Task<List<WorkTaskResultDto>> MapToGetListOutputDtosAsync(List<WorkTaskResult> entities)
    {
        var dtos = await base.MapToGetListOutputDtosAsync(entities);
        // One batched call covers every entity id, so each DTO needs no query of its own.
        var statListModels = await _workTaskResultManager.GetStatsForListAsync(entities.Select(x => x.Id));
        // Loaded once here and reused for every DTO in the loop.
        var baseDatasForDeviceState = await GetBaseDataOfDeviceStatesAsync();

        foreach (var dto in dtos)
        {
            // A DTO with no matching stats entry gets null here, so both counts below fall back to
            // 0.
            var statListModel = statListModels.FirstOrDefault(x => x.WorkTaskResultId == dto.Id);
            dto.WorksCount = statListModel?.WorksCount ?? 0;
            dto.StopDeviceCount = statListModel?.StopDeviceCount ?? 0;
            await SetOutputDtoForGetListAsync(dto, baseDatasForDeviceState);
        }

        return dtos;
    }
}
