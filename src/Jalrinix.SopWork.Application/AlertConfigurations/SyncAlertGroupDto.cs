namespace Jalrinix.SopWork.AlertConfigurations
{
    /// <summary>
    /// 同步告警分组 Dto
    /// </summary>
    public class SyncAlertGroupDto
    {
        /// <summary>
        /// 分组名称
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// 显示名称
        /// </summary>
        public string GroupDisplayName { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string GroupDescription { get; set; }

        /// <summary>
        /// 字段key
        /// </summary>
        public string FieldName { get; set; }

    }
}
