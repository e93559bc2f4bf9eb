/*
 * Repository contract for WorkTask, adding nothing to the generic operations.
 */
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.WorkTasks;

public interface IWorkTaskRepository : IRepository<WorkTask, Guid>
{
}
