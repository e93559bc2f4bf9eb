// Stand-in for ABP Framework: setting manager storing values per tenant in the application database
namespace Volo.Abp.SettingManagement;

public class Setting : Entity<Guid>
{
    public virtual string Name { get; protected set; } = default!;
    public virtual string Value { get; internal set; } = default!;
    public virtual string? ProviderName { get; protected set; }
    public virtual string? ProviderKey { get; protected set; }

    protected Setting() { }

    public Setting(Guid id, string name, string value, string? providerName = null, string? providerKey = null) : base(id)
    {
        Name = name;
        Value = value;
        ProviderName = providerName;
        ProviderKey = providerKey;
    }
}

public interface ISettingManager
{
    Task<string?> GetOrNullAsync(string name, string providerName, string? providerKey, bool fallback = true);
    Task SetAsync(string name, string? value, string providerName, string? providerKey, bool forceToSet = false);
}

public class SettingManager : ISettingManager
{
    public const string TenantProviderName = "T";
    private readonly IServiceProvider _serviceProvider;
    private readonly ISettingDefinitionManager _definitions;

    public SettingManager(IServiceProvider serviceProvider, ISettingDefinitionManager definitions)
    {
        _serviceProvider = serviceProvider;
        _definitions = definitions;
    }

    private DbContext DbContext => _serviceProvider.GetService<IEfCoreDbContext>() as DbContext
        ?? throw new AbpException("Settings need an AbpDbContext registered with AddAbpDbContext.");

    private string NormalizeKey(string providerName, string? providerKey) =>
        providerKey ?? (providerName == TenantProviderName ? _serviceProvider.GetRequiredService<ICurrentTenant>().Id?.ToString() ?? "" : "");

    private Task<Setting?> FindAsync(string name, string providerName, string key) =>
        DbContext.Set<Setting>().FirstOrDefaultAsync(s => s.Name == name && s.ProviderName == providerName && s.ProviderKey == key);

    /// <summary>
    /// With fallback, a missing row gives the definition's default at once, while ABP first falls
    /// back through lower setting providers, such as the global one.
    /// </summary>
    public async Task<string?> GetOrNullAsync(string name, string providerName, string? providerKey, bool fallback = true)
    {
        var definition = _definitions.Get(name);
        var setting = await FindAsync(name, providerName, NormalizeKey(providerName, providerKey));
        return setting?.Value ?? (fallback ? definition.DefaultValue : null);
    }

    /// <summary>
    /// forceToSet is ignored and any non-null value is stored, while ABP, unless forceToSet is
    /// true, clears the stored value when it equals the one inherited from a fallback provider.
    /// </summary>
    public async Task SetAsync(string name, string? value, string providerName, string? providerKey, bool forceToSet = false)
    {
        _definitions.Get(name);
        var key = NormalizeKey(providerName, providerKey);
        var setting = await FindAsync(name, providerName, key);
        if (value == null)
        {
            if (setting != null) DbContext.Set<Setting>().Remove(setting);
        }
        else if (setting == null)
        {
            DbContext.Set<Setting>().Add(new Setting(_serviceProvider.GetRequiredService<IGuidGenerator>().Create(), name, value, providerName, key));
        }
        else
        {
            setting.Value = value;
        }
        await DbContext.SaveChangesAsync();
    }
}

public static class TenantSettingManagerExtensions
{
    public static Task<string?> GetOrNullForCurrentTenantAsync(this ISettingManager settingManager, string name, bool fallback = true) =>
        settingManager.GetOrNullAsync(name, SettingManager.TenantProviderName, null, fallback);

    public static Task SetForCurrentTenantAsync(this ISettingManager settingManager, string name, string? value, bool forceToSet = false) =>
        settingManager.SetAsync(name, value, SettingManager.TenantProviderName, null, forceToSet);
}
