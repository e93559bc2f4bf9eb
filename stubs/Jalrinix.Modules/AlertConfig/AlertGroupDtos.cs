// Stand-in for Jalrinix.AlertConfig: alert group DTOs
using Jalrinix.AlertConfig.Groups;

namespace Jalrinix.AlertConfig.Groups.Dtos;

public class CreateUpdateAlertGroupFieldDto
{
    public Guid GroupId { get; set; }
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public AlertGroupFieldDataType DataType { get; set; }
    public string? DefaultValue { get; set; }
}
