using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// Repository contract for WorkTaskResultStatistics, adding nothing to the generic operations.
/// </summary>
public interface IWorkTaskResultStatisticsRepository : IRepository<WorkTaskResultStatistics, Guid>
{
}
