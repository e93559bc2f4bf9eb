/*
 * Repository contract for WorkTaskRecord, adding nothing to the generic operations.
 */
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.WorkTaskRecords;

public interface IWorkTaskRecordRepository : IRepository<WorkTaskRecord, Guid>
{
}
