// Stand-in for Jalrinix.ExtendPropertyManagement: data type of an extend property
namespace Jalrinix.ExtendPropertyManagement.ExtendProperties;

public enum ExtendPropertyDataTypes
{
    String = 0,
    Number = 1,
    Enum = 2
}
