using System.Threading.Tasks;
using System.Collections.Generic;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.SopWork.AlertConfigurations
{
    /// <summary>
    /// 同步告警设置帮助类
    /// </summary>
    public interface ISyncAlertConfigurationHelper : ITransientDependency
    {
        /// <summary>
        /// 同步告警配置
        /// </summary>
        /// <param name="sourceGroupName">源分组名称</param>
        /// <param name="items">目标告警分组集合</param>
        Task SyncAlertConfigurationAsync(string sourceGroupName, List<SyncAlertGroupDto> items);
    }
}
