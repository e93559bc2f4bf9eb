/*
 * Repositories for three Guid-keyed entities on SopWorkDbContext, each bound to its own repository
 * interface. None adds members to ABP's EfCoreRepository, so all querying and saving comes from
 * the base class, and the constructors only pass the DbContext provider on.
 */
using System;
using Jalrinix.SopWork.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Jalrinix.SopWork.Works;

public class EfCoreWorkRepository : EfCoreRepository<SopWorkDbContext, Work, Guid>, IWorkRepository
{
    public EfCoreWorkRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}

public class EfCoreWorkItemRepository : EfCoreRepository<SopWorkDbContext, WorkItem, Guid>, IWorkItemRepository
{
    public EfCoreWorkItemRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}

public class EfCoreWorkItemWarnRepository : EfCoreRepository<SopWorkDbContext, WorkItemWarn, Guid>, IWorkItemWarnRepository
{
    public EfCoreWorkItemWarnRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
