// Stand-in for Jalrinix.AlertConfig: data type of an alert group field
namespace Jalrinix.AlertConfig.Groups;

public enum AlertGroupFieldDataType
{
    String = 0,
    文本 = String
}
