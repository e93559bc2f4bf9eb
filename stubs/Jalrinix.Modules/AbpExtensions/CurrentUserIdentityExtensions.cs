// Stand-in for Jalrinix.AbpExtensions: whether the current user is a standard (non-administrator) user, from the user's claims
using Volo.Abp.Users;

namespace Jalrinix.AbpExtensions.Core.Identities;

public static class CurrentUserIdentityExtensions
{
    public const string AdminRole = "admin";

    public static bool IsStandard(this ICurrentUser currentUser) => currentUser.IsAuthenticated && !currentUser.IsInRole(AdminRole);
}
