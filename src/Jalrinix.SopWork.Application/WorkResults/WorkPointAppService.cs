/*
 * Provides ABP's standard create, read, update, delete and paged, sorted listing of WorkPoint
 * entities as WorkPointDto, using one DTO for both create and update; callers must be authorized,
 * and no remote API endpoint is generated.
 */
using System;
using Jalrinix.SopWork.WorkResults.Dtos;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.WorkResults
{
    /// <summary>
    /// 工序应用服务
    /// </summary>
    [Volo.Abp.RemoteService(false)]
    [Authorize]
    public class WorkPointAppService: CrudAppService<WorkPoint, WorkPointDto, Guid, PagedAndSortedResultRequestDto, CreateUpdateWorkPointDto, CreateUpdateWorkPointDto>, IWorkPointAppService
    {
        /// <summary>
        /// Holds the same repository passed to the base class, typed as IWorkPointRepository rather
        /// than the generic repository.
        /// </summary>
        private readonly IWorkPointRepository _repository;

        public WorkPointAppService(IWorkPointRepository repository) : base(repository)
        {
            _repository = repository;
        }
    }
}
