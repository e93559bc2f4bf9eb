/*
 * EF Core repositories for PatrolModel, PatrolModelItem and PatrolModelItemWarn. Each is bound to
 * SopWorkDbContext through the injected context provider and adds no members of its own.
 */
using System;
using Jalrinix.SopWork.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Jalrinix.SopWork.PatrolModels;

public class EfCorePatrolModelRepository : EfCoreRepository<SopWorkDbContext, PatrolModel, Guid>, IPatrolModelRepository
{
    public EfCorePatrolModelRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}

public class EfCorePatrolModelItemRepository : EfCoreRepository<SopWorkDbContext, PatrolModelItem, Guid>, IPatrolModelItemRepository
{
    public EfCorePatrolModelItemRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}

public class EfCorePatrolModelItemWarnRepository : EfCoreRepository<SopWorkDbContext, PatrolModelItemWarn, Guid>, IPatrolModelItemWarnRepository
{
    public EfCorePatrolModelItemWarnRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
