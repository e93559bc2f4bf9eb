// Stand-in for Jalrinix.DeviceModelManagement: kind of a model's extend property
namespace Jalrinix.DeviceModelManagement.ExtendProperties;

public enum ExtendPropertyType
{
    Static = 0,
    Realtime = 1
}
