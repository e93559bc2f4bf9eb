// Stand-in for Jalrinix.AbpExtensions: the current user's full name from the user's claims
using Volo.Abp.Users;

namespace Jalrinix.AbpExtensions.Users.Extensions;

public static class CurrentUserFullNameExtensions
{
    public static string GetFullName(this ICurrentUser currentUser)
    {
        var fullName = $"{currentUser.SurName}{currentUser.Name}";
        return string.IsNullOrWhiteSpace(fullName) ? currentUser.UserName ?? string.Empty : fullName;
    }
}
