// Stand-in for Jalrinix.AlertConfig: alert configuration, group and receive DTOs
using Jalrinix.AlertConfig.Groups;
using Jalrinix.AlertConfig.Groups.Dtos;
using Volo.Abp.Data;

namespace Jalrinix.AlertConfig.Configurations.Dtos;

public abstract class AlertConfigurationBaseDto
{
    public string GroupName { get; set; }
    public string Name { get; set; }
    public string Expression { get; set; }
    public string ExpressionType { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsBackground { get; set; }
    public string MessageTemplate { get; set; }
    public int SeverityLevel { get; set; }
    public bool IsMulit { get; set; }
    public int Times { get; set; }
    public int BeforeHours { get; set; }
    public int JudgmentType { get; set; }
    public string AlertField { get; set; }
    public string AlertFieldKey { get; set; }
    public string AlertValue { get; set; }
}

public class AlertConfigurationReceiveDto
{
    public bool IgnoreTag { get; set; }
    public bool IgnoreExpression { get; set; }
    public bool IgnoreSeverityLevel { get; set; }
    public string ExpressionType { get; set; }
    public bool IsEnabled { get; set; }
    public string ExtData { get; set; }
    public int AlarmReceiveWay { get; set; }
    public string MessageTemplate { get; set; }
}

public class AlertConfigurationDto : AlertConfigurationBaseDto
{
    public Guid Id { get; set; }
    public string? FieldName { get; set; }
    public ExtraPropertyDictionary ExtraProperties { get; set; } = new();
    public List<AlertConfigurationReceiveDto> AlertConfigurationReceives { get; set; } = [];
}

public class AlertConfigurationDataDto
{
    public AlertConfigurationDto AlertConfigurationDatainfo { get; set; }
    public AlertConfigurationOneTimeDto? AlertConfigurationOneTime { get; set; }
}

public class GetListByGroupNameRequestDto
{
    public string GroupName { get; set; }
    public bool? IsEnabled { get; set; }
    public bool? IsBackground { get; set; }
}

public class GroupAndConfigurationsInput
{
    public AlertGroupInput Group { get; set; }
    public List<AlertConfigurationInput> AlertConfigurations { get; set; } = [];
}

public class AlertGroupInput
{
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public List<AlertGroupFieldInput> Fields { get; set; } = [];
}

public class AlertGroupFieldInput
{
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public AlertGroupFieldDataType DataType { get; set; }
    public string? DefaultValue { get; set; }
    public bool IsDelete { get; set; }
}

public class AlertConfigurationInput : AlertConfigurationBaseDto
{
    public Guid? Id { get; set; }
    public bool IsDelete { get; set; }
    public string? Tag { get; set; }
    public Guid? EntityId { get; set; }
    public string? EntityTypeName { get; set; }
    public ExtraPropertyDictionary ExtraProperties { get; set; }
    public List<AlertConfigurationReceiveInput> AlertConfigurationReceives { get; set; } = [];
}

public class AlertConfigurationReceiveInput : AlertConfigurationReceiveDto
{
}

public class AlertConfigurationOneTimeDto
{
    public string GroupDisplayName { get; set; }
    public Guid? AlertConfigurationId { get; set; }
    public CreateUpdateAlertConfigurationDto CreateUpdateAlertConfiguration { get; set; }
    public List<CreateUpdateAlertGroupFieldDto> AlertGroupFields { get; set; } = [];
}

public class CreateUpdateAlertConfigurationDto : AlertConfigurationBaseDto
{
    public string Tag { get; set; }
    public List<CreateUpdateAlertConfigurationReceiveDto> AlertConfigurationReceives { get; set; } = [];
}

public class CreateUpdateAlertConfigurationReceiveDto : AlertConfigurationReceiveDto
{
    public Guid? Id { get; set; }
    public Guid AlertConfigurationId { get; set; }
}
