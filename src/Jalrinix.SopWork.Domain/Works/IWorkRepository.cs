/*
 * Declares generic repository contracts for Work, WorkItem and WorkItemWarn entities, each adding
 * no members.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.Works;

public interface IWorkRepository : IRepository<Work, Guid>
{
}

public interface IWorkItemRepository : IRepository<WorkItem, Guid>
{
}

public interface IWorkItemWarnRepository : IRepository<WorkItemWarn, Guid>
{
}
