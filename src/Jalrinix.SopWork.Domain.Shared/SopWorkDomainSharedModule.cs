/*
 * Declares the shared domain module, which depends on JalrinixModulesModule so that module loads
 * first.
 */
using Volo.Abp.Modularity;

namespace Jalrinix.SopWork;

[DependsOn(typeof(Jalrinix.JalrinixModulesModule))]
public class SopWorkDomainSharedModule : AbpModule
{
}
