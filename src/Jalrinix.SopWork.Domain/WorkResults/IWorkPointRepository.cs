/*
 * Repository contract for WorkPoint, adding nothing to the generic operations.
 */
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.WorkResults;

public interface IWorkPointRepository : IRepository<WorkPoint, Guid>
{
}
