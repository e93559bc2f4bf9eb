/*
 * EF Core repository for BaseData on SopWorkDbContext, which gets the context through the injected
 * provider and adds nothing to the generic operations.
 */
using System;
using Jalrinix.SopWork.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Jalrinix.SopWork.Commons;

public class EfCoreBaseDataRepository : EfCoreRepository<SopWorkDbContext, BaseData, Guid>, IBaseDataRepository
{
    public EfCoreBaseDataRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
