// Stand-in for ABP Framework: current principal, claim types, current user and current tenant
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Volo.Abp.Data;
using Volo.Abp.Security.Claims;

namespace Volo.Abp.Security.Claims
{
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
}

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        bool IsAuthenticated { get; }
        Guid? Id { get; }
        string? UserName { get; }
        string? Name { get; }
        string? SurName { get; }
        Guid? TenantId { get; }
        string[] Roles { get; }
        Claim? FindClaim(string claimType);
        Claim[] GetAllClaims();
        bool IsInRole(string roleName);
    }

    public class CurrentUser : ICurrentUser
    {
        private readonly ICurrentPrincipalAccessor _principalAccessor;
        public CurrentUser(ICurrentPrincipalAccessor principalAccessor) => _principalAccessor = principalAccessor;

        private ClaimsPrincipal Principal => _principalAccessor.Principal;
        public bool IsAuthenticated => Id.HasValue;
        public Guid? Id => Guid.TryParse(FindClaim(AbpClaimTypes.UserId)?.Value, out var id) ? id : null;
        public string? UserName => FindClaim(AbpClaimTypes.UserName)?.Value;
        public string? Name => FindClaim(AbpClaimTypes.Name)?.Value;
        public string? SurName => FindClaim(AbpClaimTypes.SurName)?.Value;
        public Guid? TenantId => Guid.TryParse(FindClaim(AbpClaimTypes.TenantId)?.Value, out var id) ? id : null;
        public string[] Roles => Principal.Claims.Where(c => c.Type == AbpClaimTypes.Role).Select(c => c.Value).Distinct().ToArray();

        public Claim? FindClaim(string claimType) => Principal.Claims.FirstOrDefault(c => c.Type == claimType);
        public Claim[] GetAllClaims() => Principal.Claims.ToArray();
        public bool IsInRole(string roleName) => Roles.Contains(roleName);
    }

    public static class CurrentUserExtensions
    {
        public static string? FindClaimValue(this ICurrentUser currentUser, string claimType) => currentUser.FindClaim(claimType)?.Value;

        public static Guid GetId(this ICurrentUser currentUser) =>
            currentUser.Id ?? throw new AbpException("Current user is not authenticated, so there is no user id.");
    }
}

namespace Volo.Abp.MultiTenancy
{
    public interface IMultiTenant
    {
        Guid? TenantId { get; }
    }

    public class BasicTenantInfo
    {
        public Guid? TenantId { get; }
        public string? Name { get; }

        public BasicTenantInfo(Guid? tenantId, string? name = null)
        {
            TenantId = tenantId;
            Name = name;
        }
    }

    public interface ICurrentTenantAccessor
    {
        BasicTenantInfo? Current { get; set; }
    }

    public class AsyncLocalCurrentTenantAccessor : ICurrentTenantAccessor
    {
        private readonly AsyncLocal<BasicTenantInfo?> _current = new();
        public BasicTenantInfo? Current { get => _current.Value; set => _current.Value = value; }
    }

    public interface ICurrentTenant
    {
        bool IsAvailable { get; }
        Guid? Id { get; }
        string? Name { get; }
        IDisposable Change(Guid? id, string? name = null);
    }

    public class CurrentTenant : ICurrentTenant
    {
        private readonly ICurrentTenantAccessor _accessor;
        private readonly ICurrentPrincipalAccessor _principalAccessor;

        public CurrentTenant(ICurrentTenantAccessor accessor, ICurrentPrincipalAccessor principalAccessor)
        {
            _accessor = accessor;
            _principalAccessor = principalAccessor;
        }

        public Guid? Id => _accessor.Current != null
            ? _accessor.Current.TenantId
            : Guid.TryParse(_principalAccessor.Principal.FindFirst(AbpClaimTypes.TenantId)?.Value, out var id) ? id : null;

        public string? Name => _accessor.Current?.Name;
        public bool IsAvailable => Id.HasValue;

        public IDisposable Change(Guid? id, string? name = null)
        {
            var previous = _accessor.Current;
            _accessor.Current = new BasicTenantInfo(id, name);
            return new DisposeAction(() => _accessor.Current = previous);
        }
    }
}
