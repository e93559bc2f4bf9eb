// Stand-in for the Jalrinix products: the module the stand-ins belong to
using Volo.Abp.Modularity;

namespace Jalrinix;

public class JalrinixModulesModule : AbpModule
{
}
