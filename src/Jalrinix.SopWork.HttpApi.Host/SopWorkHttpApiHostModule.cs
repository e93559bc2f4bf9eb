/*
 * On start-up, creates the database schema in a scope of its own if it is missing, then adds the
 * header sign-in middleware. Finally it maps the service endpoints over the assemblies of every
 * loaded module.
 */
using Jalrinix.SopWork.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace Jalrinix.SopWork;

[DependsOn(typeof(SopWorkApplicationModule), typeof(Jalrinix.JalrinixModulesModule))]
public class SopWorkHttpApiHostModule : AbpModule
{
    public override void OnApplicationInitialization(ApplicationInitializationContext context)
    {
        using (var scope = context.ServiceProvider.CreateScope())
        {
            scope.ServiceProvider.GetRequiredService<SopWorkDbContext>().Database.EnsureCreated();
        }

        var app = context.GetApplicationBuilder();
        app.UseSignInStandIn();
        ((IEndpointRouteBuilder)app).MapApplicationServices(context.ServiceProvider.GetRequiredService<AbpModuleList>().Modules.Select(m => m.GetType().Assembly));
    }
}
