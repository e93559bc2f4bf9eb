/*
 * Repositories for two Guid-keyed entities on SopWorkDbContext that add nothing to ABP's
 * EfCoreRepository. Every query and write comes from the base class, and each constructor only
 * hands the DbContext provider to it.
 */
using Jalrinix.SopWork.EntityFrameworkCore;
using Jalrinix.SopWork.WorkTaskRecords;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Jalrinix.SopWork.WorkTasks;

public class EfCoreWorkTaskRepository : EfCoreRepository<SopWorkDbContext, WorkTask, Guid>, IWorkTaskRepository
{
    public EfCoreWorkTaskRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}

public class EfCoreWorkTaskRecordRepository : EfCoreRepository<SopWorkDbContext, WorkTaskRecord, Guid>, IWorkTaskRecordRepository
{
    public EfCoreWorkTaskRecordRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
