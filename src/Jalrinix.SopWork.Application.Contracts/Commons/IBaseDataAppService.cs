/*
 * ABP CRUD service for base data, keyed by Guid, with no extra operations.
 */
using System;
using Jalrinix.SopWork.Commons.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.SopWork.Commons;

public interface IBaseDataAppService : ICrudAppService<BaseDataDto, Guid, GetBaseDataDto, CreateUpdateBaseDataDto>
{
}
