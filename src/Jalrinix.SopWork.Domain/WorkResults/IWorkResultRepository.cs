/*
 * Repository contract for WorkResult, adding nothing to the generic operations.
 */
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.WorkResults;

public interface IWorkResultRepository : IRepository<WorkResult, Guid>
{
}
