// Stand-in for Jalrinix.Utility: date helpers
namespace Jalrinix.Utility.Date;

public static class DateExtensions
{
    public static DateTime Begin(this DateTime dateTime) => dateTime.Date;
}
