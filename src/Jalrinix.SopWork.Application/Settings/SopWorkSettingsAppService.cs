/*
 * Reads and writes two groups of per-tenant settings, event push and work task result, through
 * ABP's setting manager. Each Set method stores the DTO's fields as strings under fixed key names,
 * turning booleans into strings with ToString. The matching Get method reads the same keys back
 * and parses them into a new DTO. A group's setter and getter must use identical key strings,
 * because each key is a repeated literal in both methods. No state is kept beyond the injected
 * setting manager.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.SettingManagement;

namespace Jalrinix.SopWork.Settings
{
    public class SopWorkSettingsAppService : SopWorkAppService, ISopWorkSettingsAppService
    {
        protected ISettingManager SettingManager { get; }

        public SopWorkSettingsAppService(
            ISettingManager settingManager)
        {
            SettingManager = settingManager;
        }

        public async Task SetEventPushSettingAsync(WorkResultEventPushSettingDto input)
        {
            // The importance levels value is stored unchanged as a string. The three boolean flags
            // that follow are written with ToString, which gives "True" or "False".
            await SettingManager.SetForCurrentTenantAsync("SopWork.EventPushSetting.PushEventImportanceLevels", input.PushEventImportanceLevels).ConfigureAwait(false);
            await SettingManager.SetForCurrentTenantAsync("SopWork.EventPushSetting.AutoPushEvent", input.AutoPushEvent.ToString()).ConfigureAwait(false);
            await SettingManager.SetForCurrentTenantAsync("SopWork.EventPushSetting.PushEventAfterAudited", input.PushEventAfterAudited.ToString()).ConfigureAwait(false);
            await SettingManager.SetForCurrentTenantAsync("SopWork.EventPushSetting.AssignOrganizationUnit", input.AssignOrganizationUnit.ToString()).ConfigureAwait(false);
        }

        public async Task<WorkResultEventPushSettingDto> GetEventPushSettingAsync()
        {
            var dto = new WorkResultEventPushSettingDto();

            dto.PushEventImportanceLevels = await SettingManager.GetOrNullForCurrentTenantAsync("SopWork.EventPushSetting.PushEventImportanceLevels").ConfigureAwait(false);
            var autoPushEvent = await SettingManager.GetOrNullForCurrentTenantAsync("SopWork.EventPushSetting.AutoPushEvent").ConfigureAwait(false);
            // bool.Parse accepts the stored "True" or "False" in any letter case, but a null or
            // other value makes it throw. Each boolean key must therefore already hold a value
            // before this getter is called.
            dto.AutoPushEvent = bool.Parse(autoPushEvent);
            var pushEventAfterAudited = await SettingManager.GetOrNullForCurrentTenantAsync("SopWork.EventPushSetting.PushEventAfterAudited").ConfigureAwait(false);
            dto.PushEventAfterAudited = bool.Parse(pushEventAfterAudited);
            var assignOrganizationUnit = await SettingManager.GetOrNullForCurrentTenantAsync("SopWork.EventPushSetting.AssignOrganizationUnit").ConfigureAwait(false);
            dto.AssignOrganizationUnit = bool.Parse(assignOrganizationUnit);

            return dto;
        }

        /// <summary>
        /// 设置工作任务成果设置
        /// </summary>
        public async Task SetWorkTaskResultSettingAsync(WorkTaskResultSettingDto input)
        {
            await SettingManager.SetForCurrentTenantAsync("SopWork.WorkTaskResultSetting.IsNeedExecutorAllOver", input.IsNeedExecutorAllOver.ToString()).ConfigureAwait(false);
            await SettingManager.SetForCurrentTenantAsync("SopWork.WorkTaskResultSetting.ReDoAfterReject", input.ReDoAfterReject.ToString()).ConfigureAwait(false);
        }

        /// <summary>
        /// 获取工作任务成果设置
        /// </summary>
        public async Task<WorkTaskResultSettingDto> GetWorkTaskResultSettingAsync()
        {
            var dto = new WorkTaskResultSettingDto();

            var isNeedExecutorAllOver = await SettingManager.GetOrNullForCurrentTenantAsync("SopWork.WorkTaskResultSetting.IsNeedExecutorAllOver").ConfigureAwait(false);
            // The same parsing rule applies here as in the event push getter. Both keys need a
            // stored boolean string, such as one written by SetWorkTaskResultSettingAsync, or
            // bool.Parse throws.
            dto.IsNeedExecutorAllOver = bool.Parse(isNeedExecutorAllOver);
            var reDoAfterReject = await SettingManager.GetOrNullForCurrentTenantAsync("SopWork.WorkTaskResultSetting.ReDoAfterReject").ConfigureAwait(false);
            dto.ReDoAfterReject = bool.Parse(reDoAfterReject);

            return dto;
        }
    }
}
