// Stand-in for ABP Framework: current principal and ABP claim types
namespace Volo.Abp.Security.Claims;

public static class AbpClaimTypes
{
    public static string UserId { get; set; } = ClaimTypes.NameIdentifier;
    public static string UserName { get; set; } = ClaimTypes.Name;
    public static string Name { get; set; } = ClaimTypes.GivenName;
    public static string SurName { get; set; } = ClaimTypes.Surname;
    public static string Role { get; set; } = ClaimTypes.Role;
    public static string TenantId { get; set; } = "tenantid";
}

public interface ICurrentPrincipalAccessor
{
    ClaimsPrincipal Principal { get; }
}

public class HttpContextCurrentPrincipalAccessor : ICurrentPrincipalAccessor
{
    private static readonly ClaimsPrincipal Anonymous = new(new ClaimsIdentity());
    private readonly IHttpContextAccessor _httpContextAccessor;

    public HttpContextCurrentPrincipalAccessor(IHttpContextAccessor httpContextAccessor) => _httpContextAccessor = httpContextAccessor;

    public ClaimsPrincipal Principal => _httpContextAccessor.HttpContext?.User ?? Thread.CurrentPrincipal as ClaimsPrincipal ?? Anonymous;
}
