/*
 * Generic ABP repositories for patrol items and their warnings, with no custom queries added.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.PatrolItems;

public interface IPatrolItemRepository : IRepository<PatrolItem, Guid>
{
}

public interface IPatrolItemWarnRepository : IRepository<PatrolItemWarn, Guid>
{
}
