/*
 * EF Core repositories for PatrolItem and PatrolItemWarn on SopWorkDbContext. Both only inherit
 * the generic operations and get the context from the injected provider.
 */
using System;
using Jalrinix.SopWork.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Jalrinix.SopWork.PatrolItems;

public class EfCorePatrolItemRepository : EfCoreRepository<SopWorkDbContext, PatrolItem, Guid>, IPatrolItemRepository
{
    public EfCorePatrolItemRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}

public class EfCorePatrolItemWarnRepository : EfCoreRepository<SopWorkDbContext, PatrolItemWarn, Guid>, IPatrolItemWarnRepository
{
    public EfCorePatrolItemWarnRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
