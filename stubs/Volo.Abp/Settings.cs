// Stand-in for ABP Framework: setting definitions and the setting manager storing values per tenant in the application database
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Guids;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Settings;

namespace Volo.Abp.Settings
{
    public class SettingDefinition
    {
        public string Name { get; }
        public string? DefaultValue { get; set; }

        public SettingDefinition(string name, string? defaultValue = null)
        {
            Name = name;
            DefaultValue = defaultValue;
        }
    }

    public interface ISettingDefinitionContext
    {
        void Add(params SettingDefinition[] definitions);
    }

    public interface ISettingDefinitionProvider
    {
        void Define(ISettingDefinitionContext context);
    }

    public abstract class SettingDefinitionProvider : ISettingDefinitionProvider
    {
        public abstract void Define(ISettingDefinitionContext context);
    }

    public interface ISettingDefinitionManager
    {
        SettingDefinition Get(string name);
        SettingDefinition? GetOrNull(string name);
    }

    public class SettingDefinitionManager : ISettingDefinitionManager, ISettingDefinitionContext
    {
        private readonly Lazy<Dictionary<string, SettingDefinition>> _definitions;
        private Dictionary<string, SettingDefinition>? _building;

        public SettingDefinitionManager(IServiceProvider serviceProvider)
        {
            _definitions = new Lazy<Dictionary<string, SettingDefinition>>(() =>
            {
                _building = new Dictionary<string, SettingDefinition>();
                using var scope = serviceProvider.CreateScope();
                foreach (var provider in scope.ServiceProvider.GetServices<SettingDefinitionProvider>()) provider.Define(this);
                return _building;
            });
        }

        void ISettingDefinitionContext.Add(params SettingDefinition[] definitions)
        {
            foreach (var definition in definitions) _building![definition.Name] = definition;
        }

        public SettingDefinition Get(string name) => GetOrNull(name) ?? throw new AbpException("Undefined setting: " + name);
        public SettingDefinition? GetOrNull(string name) => _definitions.Value.GetValueOrDefault(name);
    }

    public interface ISettingProvider
    {
        Task<string?> GetOrNullAsync(string name);
    }

    public class SettingProvider : ISettingProvider
    {
        private readonly SettingManagement.ISettingManager _settingManager;
        public SettingProvider(SettingManagement.ISettingManager settingManager) => _settingManager = settingManager;
        public Task<string?> GetOrNullAsync(string name) => _settingManager.GetOrNullAsync(name, SettingManagement.SettingManager.TenantProviderName, null);
    }
}

namespace Volo.Abp.SettingManagement
{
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

        public async Task<string?> GetOrNullAsync(string name, string providerName, string? providerKey, bool fallback = true)
        {
            var definition = _definitions.Get(name);
            var setting = await FindAsync(name, providerName, NormalizeKey(providerName, providerKey));
            return setting?.Value ?? (fallback ? definition.DefaultValue : null);
        }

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
}
