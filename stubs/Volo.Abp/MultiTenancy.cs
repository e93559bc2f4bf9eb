// Stand-in for ABP Framework: multi-tenancy: IMultiTenant and current tenant
namespace Volo.Abp.MultiTenancy;

public interface IMultiTenant
{
    Guid? TenantId { get; }
}

public interface ICurrentTenant
{
    Guid? Id { get; }
    IDisposable Change(Guid? id, string? name = null);
}

public class CurrentTenant(ICurrentPrincipalAccessor principalAccessor) : ICurrentTenant
{
    private static readonly AsyncLocal<Tuple<Guid?, string?>?> Current = new();

    /// <summary>
    /// Falls back to the tenant claim, while ABP's CurrentTenant reads only its accessor, which
    /// middleware fills.
    /// </summary>
    public Guid? Id => Current.Value != null ? Current.Value.Item1
        : Guid.TryParse(principalAccessor.Principal.FindFirst(AbpClaimTypes.TenantId)?.Value, out var id) ? id : null;

    public IDisposable Change(Guid? id, string? name = null)
    {
        var previous = Current.Value;
        Current.Value = Tuple.Create(id, name);
        return new DisposeAction(() => Current.Value = previous);
    }
}
