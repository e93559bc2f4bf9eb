// Stand-in for the sign-in service: headers X-User-Id, X-User-Name and X-Tenant-Id become the current user
using System.Security.Claims;
using Volo.Abp.Security.Claims;

namespace Jalrinix.SopWork;

public static class SignInStandInMiddleware
{
    public static IApplicationBuilder UseSignInStandIn(this IApplicationBuilder app) => app.Use(async (context, next) =>
    {
        var headers = context.Request.Headers;
        // Only a valid GUID in X-User-Id replaces the user. An empty name adds no name claims, and
        // a tenant id that cannot be parsed is ignored.
        if (Guid.TryParse(headers["X-User-Id"], out var userId))
        {
            var name = headers["X-User-Name"].ToString();
            var claims = new List<Claim> { new(AbpClaimTypes.UserId, userId.ToString()) };
            if (name.Length > 0)
            {
                claims.Add(new Claim(AbpClaimTypes.UserName, name));
                claims.Add(new Claim(AbpClaimTypes.Name, name));
            }
            if (Guid.TryParse(headers["X-Tenant-Id"], out var tenantId))
            {
                claims.Add(new Claim(AbpClaimTypes.TenantId, tenantId.ToString()));
            }
            // Giving an authentication type makes IsAuthenticated true, which the endpoint
            // authorization check relies on.
            context.User = new ClaimsPrincipal(new ClaimsIdentity(claims, "SignInStandIn", AbpClaimTypes.UserName, AbpClaimTypes.Role));
        }
        await next();
    });
}
