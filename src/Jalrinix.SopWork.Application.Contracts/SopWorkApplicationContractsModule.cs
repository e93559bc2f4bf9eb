/*
 * ABP loads SopWorkDomainSharedModule before this contracts module.
 */
using Volo.Abp.Modularity;

namespace Jalrinix.SopWork;

[DependsOn(typeof(SopWorkDomainSharedModule))]
public class SopWorkApplicationContractsModule : AbpModule
{
}
