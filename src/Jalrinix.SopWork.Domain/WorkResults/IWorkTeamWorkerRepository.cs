using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// Repository contract for WorkTeamWorker, adding nothing to the generic operations.
/// </summary>
public interface IWorkTeamWorkerRepository : IRepository<WorkTeamWorker, Guid>
{
}
