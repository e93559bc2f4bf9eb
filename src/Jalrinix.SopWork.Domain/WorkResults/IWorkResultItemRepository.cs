/*
 * Repository contract for WorkResultItem, adding nothing to the generic operations.
 */
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.WorkResults;

public interface IWorkResultItemRepository : IRepository<WorkResultItem, Guid>
{
}
