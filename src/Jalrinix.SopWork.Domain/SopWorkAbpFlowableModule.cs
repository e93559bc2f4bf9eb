using Volo.Abp.Modularity;

namespace Jalrinix.SopWork;

/// <summary>
/// 流程审批（AbpFlowable）接入模块
/// </summary>
[DependsOn(typeof(SopWorkDomainModule), typeof(JalrinixModulesModule))]
public class SopWorkAbpFlowableModule : AbpModule
{
}
