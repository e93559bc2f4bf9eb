/*
 * Registers six module setting names with string defaults. The push importance-level list defaults
 * to empty, and each of the five flags defaults to "False".
 */
using Volo.Abp.Settings;

namespace Jalrinix.SopWork.Settings;

public class SopWorkSettingDefinitionProvider : SettingDefinitionProvider
{
    public override void Define(ISettingDefinitionContext context)
    {
        context.Add(
            new SettingDefinition("SopWork.EventPushSetting.PushEventImportanceLevels", ""),
            new SettingDefinition("SopWork.EventPushSetting.AutoPushEvent", "False"),
            new SettingDefinition("SopWork.EventPushSetting.PushEventAfterAudited", "False"),
            new SettingDefinition("SopWork.EventPushSetting.AssignOrganizationUnit", "False"),
            new SettingDefinition("SopWork.WorkTaskResultSetting.IsNeedExecutorAllOver", "False"),
            new SettingDefinition("SopWork.WorkTaskResultSetting.ReDoAfterReject", "False"));
    }
}
