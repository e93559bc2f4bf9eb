/*
 * Repository for BaseData offering only the generic ABP operations.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.Commons;

public interface IBaseDataRepository : IRepository<BaseData, Guid>
{
}
