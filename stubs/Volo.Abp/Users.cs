// Stand-in for ABP Framework: current user
namespace Volo.Abp.Users;

public interface ICurrentUser
{
    bool IsAuthenticated { get; }
    Guid? Id { get; }
    string? UserName { get; }
    string? Name { get; }
    string? SurName { get; }
    Guid? TenantId { get; }
    bool IsInRole(string roleName);
}

public class CurrentUser(ICurrentPrincipalAccessor principalAccessor) : ICurrentUser
{

    private ClaimsPrincipal Principal => principalAccessor.Principal;
    public bool IsAuthenticated => Id.HasValue;
    public Guid? Id => Guid.TryParse(FindClaim(AbpClaimTypes.UserId)?.Value, out var id) ? id : null;
    public string? UserName => FindClaim(AbpClaimTypes.UserName)?.Value;
    public string? Name => FindClaim(AbpClaimTypes.Name)?.Value;
    public string? SurName => FindClaim(AbpClaimTypes.SurName)?.Value;
    public Guid? TenantId => Guid.TryParse(FindClaim(AbpClaimTypes.TenantId)?.Value, out var id) ? id : null;
    public string[] Roles => Principal.Claims.Where(c => c.Type == AbpClaimTypes.Role).Select(c => c.Value).Distinct().ToArray();

    public Claim? FindClaim(string claimType) => Principal.Claims.FirstOrDefault(c => c.Type == claimType);
    public bool IsInRole(string roleName) => Roles.Contains(roleName);
}

public static class CurrentUserExtensions
{
    public static Guid GetId(this ICurrentUser currentUser) =>
        currentUser.Id ?? throw new AbpException("Current user is not authenticated, so there is no user id.");
}
