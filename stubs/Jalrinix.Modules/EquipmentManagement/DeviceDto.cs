// Stand-in for Jalrinix.EquipmentManagement: device DTO
namespace Jalrinix.EquipmentManagement.Devices.Dtos;

public class DeviceDto
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public Guid? DeviceGroupId { get; set; }
    public Guid? AssetId { get; set; }
    public Guid? DeviceModelId { get; set; }
    public Guid? WFDeviceModelVersionId { get; set; }
}
