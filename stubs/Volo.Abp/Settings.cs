// Stand-in for ABP Framework: setting definitions
namespace Volo.Abp.Settings;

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
}

public abstract class SettingDefinitionProvider : ISettingDefinitionProvider
{
    public abstract void Define(ISettingDefinitionContext context);
}

public interface ISettingDefinitionManager
{
    SettingDefinition Get(string name);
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
            // Providers come from DI here, while ABP builds them from the types listed in its
            // setting options.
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
