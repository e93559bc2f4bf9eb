/*
 * Registers SopWorkDbContext with ABP on SQLite, after the domain and ABP EF Core modules it
 * depends on.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace Jalrinix.SopWork.EntityFrameworkCore;

[DependsOn(typeof(SopWorkDomainModule), typeof(AbpEntityFrameworkCoreModule))]
public class SopWorkEntityFrameworkCoreModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Without a "Default" connection string, a local sopwork.db file is used.
        var connectionString = context.Configuration.GetConnectionString("Default") ?? "Data Source=sopwork.db";
        context.Services.AddAbpDbContext<SopWorkDbContext>(options =>
            options.UseSqlite(connectionString, sqlite => sqlite.UseQuerySplittingBehavior(QuerySplittingBehavior.SingleQuery)));
    }
}
