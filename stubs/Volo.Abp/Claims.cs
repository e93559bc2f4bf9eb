// Stand-in for ABP Framework: current principal and ABP claim types
namespace Volo.Abp.Security.Claims;

public static class AbpClaimTypes
{
    public static string UserId { get; set; } = ClaimTypes.NameIdentifier;
    public static string UserName { get; set; } = ClaimTypes.Name;
    public static string Name { get; set; } = ClaimTypes.GivenName;
    public static string SurName { get; set; } = ClaimTypes.Surname;
    public static string Role { get; set; } = ClaimTypes.Role;
    public static string Email { get; set; } = ClaimTypes.Email;
    public static string TenantId { get; set; } = "tenantid";
}

public interface ICurrentPrincipalAccessor
{
    ClaimsPrincipal Principal { get; }
    IDisposable Change(ClaimsPrincipal principal);
}

public class HttpContextCurrentPrincipalAccessor : ICurrentPrincipalAccessor
{
    private static readonly ClaimsPrincipal Anonymous = new(new ClaimsIdentity());
    private readonly AsyncLocal<ClaimsPrincipal?> _current = new();
    private readonly IHttpContextAccessor _httpContextAccessor;

    public HttpContextCurrentPrincipalAccessor(IHttpContextAccessor httpContextAccessor) => _httpContextAccessor = httpContextAccessor;

    public ClaimsPrincipal Principal => _current.Value ?? _httpContextAccessor.HttpContext?.User ?? Thread.CurrentPrincipal as ClaimsPrincipal ?? Anonymous;

    public IDisposable Change(ClaimsPrincipal principal)
    {
        var previous = _current.Value;
        _current.Value = principal;
        return new DisposeAction(() => _current.Value = previous);
    }
}
