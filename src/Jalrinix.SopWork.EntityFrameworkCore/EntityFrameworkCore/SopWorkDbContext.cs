/*
 * Entity Framework Core context for this module; model building runs ABP's base configuration
 * first, then ConfigureSopWork for the module's own entity mappings.
 */
using Microsoft.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Jalrinix.SopWork.EntityFrameworkCore;

public class SopWorkDbContext : AbpDbContext<SopWorkDbContext>
{
    public SopWorkDbContext(DbContextOptions<SopWorkDbContext> options) : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        base.OnModelCreating(builder);
        builder.ConfigureSopWork();
    }
}
