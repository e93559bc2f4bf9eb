// Stand-in for Jalrinix.EquipmentManagement: device extend property DTOs
using Jalrinix.DeviceModelManagement.ExtendProperties;
using Jalrinix.ExtendPropertyManagement.ExtendProperties;
using Volo.Abp.Data;

namespace Jalrinix.EquipmentManagement.ExtendProperties.Dtos;

public class DeviceExtendPropertyDto
{
    public Guid Id { get; set; }
    public string? FieldName { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public ExtendPropertyType PropertyType { get; set; }
    public ExtendPropertyDataTypes DataType { get; set; }
    public string DataTypeId { get; set; }
    public string Value { get; set; }
    public decimal? MaxLimit { get; set; }
    public decimal? MinLimit { get; set; }
    public Guid? ListId { get; set; }
    public int Sort { get; set; }
    public string Unit { get; set; }
    public ExtraPropertyDictionary ExtraProperties { get; set; } = new();
}

public class GetDevicePropertiesRequestDto
{
    public Guid DeviceId { get; set; }
    public string DeviceCode { get; set; }
}

public class GetDeviceExtendPropertyListDto
{
    public string? Filter { get; set; }
}
