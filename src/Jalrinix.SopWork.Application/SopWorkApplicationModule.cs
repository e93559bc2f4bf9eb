/*
 * Module class that makes ABP load the contracts, domain, EF Core, Flowable and
 * distributed-locking modules first, then registers AutoMapper object mappers for both this module
 * and the domain module.
 */
using Jalrinix.AbpFlowable;
using Jalrinix.SopWork.EntityFrameworkCore;
using Volo.Abp.AutoMapper;
using Volo.Abp.DistributedLocking;
using Volo.Abp.Modularity;

namespace Jalrinix.SopWork;

[DependsOn(
    typeof(SopWorkApplicationContractsModule),
    typeof(Volo.Abp.Application.AbpDddApplicationModule),
    typeof(AbpAutoMapperModule),
    typeof(SopWorkDomainModule),
    typeof(SopWorkEntityFrameworkCoreModule),
    typeof(SopWorkAbpFlowableModule),
    typeof(AbpDistributedLockingAbstractionsModule)
)]
public class SopWorkApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAutoMapperObjectMapper<SopWorkApplicationModule>();
        // Needed so code mapping with the domain module as its context can resolve a mapper.
        context.Services.AddAutoMapperObjectMapper<SopWorkDomainModule>();
        // With validation on, unmapped destination members fail at startup.
        Configure<AbpAutoMapperOptions>(options => { options.AddMaps<SopWorkApplicationModule>(validate: true); });
    }
}
