/*
 * Repository contract for WorkExecutor, adding nothing to the generic operations.
 */
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.WorkResults;

public interface IWorkExecutorRepository : IRepository<WorkExecutor, Guid>
{
}
