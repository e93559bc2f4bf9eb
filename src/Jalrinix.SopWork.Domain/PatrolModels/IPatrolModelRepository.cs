/*
 * Generic ABP repositories for patrol models, their items and the items' warnings. None adds a
 * custom query method.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.PatrolModels;

public interface IPatrolModelRepository : IRepository<PatrolModel, Guid>
{
}

public interface IPatrolModelItemRepository : IRepository<PatrolModelItem, Guid>
{
}

public interface IPatrolModelItemWarnRepository : IRepository<PatrolModelItemWarn, Guid>
{
}
