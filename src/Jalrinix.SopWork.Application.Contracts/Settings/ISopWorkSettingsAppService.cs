using System.Threading.Tasks;
using Volo.Abp.Application.Services;

namespace Jalrinix.SopWork.Settings;

public interface ISopWorkSettingsAppService : IApplicationService
{
    Task SetEventPushSettingAsync(WorkResultEventPushSettingDto input);
    Task<WorkResultEventPushSettingDto> GetEventPushSettingAsync();
    Task SetWorkTaskResultSettingAsync(WorkTaskResultSettingDto input);
    Task<WorkTaskResultSettingDto> GetWorkTaskResultSettingAsync();
}

/// <summary>
/// 工作成果事件推送设置
/// </summary>
public class WorkResultEventPushSettingDto
{
    /// <summary>
    /// 推送事件的重要等级
    /// </summary>
    public string? PushEventImportanceLevels { get; set; }

    /// <summary>
    /// 自动推送事件
    /// </summary>
    public bool AutoPushEvent { get; set; }

    /// <summary>
    /// 审核后推送事件
    /// </summary>
    public bool PushEventAfterAudited { get; set; }

    /// <summary>
    /// 指定组织机构
    /// </summary>
    public bool AssignOrganizationUnit { get; set; }
}

/// <summary>
/// 工作任务成果设置
/// </summary>
public class WorkTaskResultSettingDto
{
    /// <summary>
    /// 需要所有执行人完成
    /// </summary>
    public bool IsNeedExecutorAllOver { get; set; }

    /// <summary>
    /// 驳回后重做
    /// </summary>
    public bool ReDoAfterReject { get; set; }
}
