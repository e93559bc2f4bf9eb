/*
 * Exposes default ABP CRUD for work tasks, with paged and sorted listing and one DTO for both
 * create and update. It is not published as a remote endpoint and requires an authenticated
 * caller.
 */
using System;
using Jalrinix.SopWork.WorkTasks.Dtos;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.SopWork.WorkTasks
{
    /// <summary>
    /// 工作任务应用服务
    /// </summary>
    [Volo.Abp.RemoteService(false)]
    [Authorize]
    public class WorkTaskAppService : CrudAppService<WorkTask, WorkTaskDto, Guid, PagedAndSortedResultRequestDto, CreateUpdateWorkTaskDto, CreateUpdateWorkTaskDto>, IWorkTaskAppService
    {
        public WorkTaskAppService(IWorkTaskRepository repository) : base(repository)
        {
        }
    }
}
