// Stand-in for ABP Framework: dependency markers, lazy service provider and conventional registration
namespace Volo.Abp.DependencyInjection;

public interface ITransientDependency { }
public interface IScopedDependency { }
public interface ISingletonDependency { }

public interface IAbpLazyServiceProvider
{
    T LazyGetRequiredService<T>() where T : notnull;
    T? LazyGetService<T>();
    object? LazyGetService(Type serviceType);
}

public class AbpLazyServiceProvider : IAbpLazyServiceProvider
{
    private readonly ConcurrentDictionary<Type, object?> _cache = new();
    protected IServiceProvider ServiceProvider { get; }
    public AbpLazyServiceProvider(IServiceProvider serviceProvider) => ServiceProvider = serviceProvider;

    public T LazyGetRequiredService<T>() where T : notnull => (T)LazyGetRequiredService(typeof(T));
    public object LazyGetRequiredService(Type serviceType) =>
        LazyGetService(serviceType) ?? throw new InvalidOperationException($"No service for type '{serviceType}' has been registered.");
    public T? LazyGetService<T>() => (T?)LazyGetService(typeof(T));
    public object? LazyGetService(Type serviceType) => _cache.GetOrAdd(serviceType, t => ServiceProvider.GetService(t));
}

internal static class ConventionalRegistrar
{
    private static readonly HashSet<Type> Markers = new() { typeof(ITransientDependency), typeof(IScopedDependency), typeof(ISingletonDependency) };
    private static readonly ConcurrentDictionary<Type, PropertyInfo?> LazyProps = new();

    public static void RegisterAssembly(IServiceCollection services, Assembly assembly, BackgroundJobRegistry jobs)
    {
        Type[] types;
        try { types = assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray()!; }
        foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters))
        {
            RegisterType(services, type, jobs);
        }
    }

    private static void RegisterType(IServiceCollection services, Type type, BackgroundJobRegistry jobs)
    {
        var interfaces = type.GetInterfaces();
        ServiceLifetime? lifetime =
            typeof(ISingletonDependency).IsAssignableFrom(type) ? ServiceLifetime.Singleton :
            typeof(IScopedDependency).IsAssignableFrom(type) ? ServiceLifetime.Scoped :
            typeof(ITransientDependency).IsAssignableFrom(type) ? ServiceLifetime.Transient : null;
        var isJob = FindJobArgs(type);
        var byConvention = lifetime != null
            || typeof(ApplicationService).IsAssignableFrom(type)
            || typeof(DomainService).IsAssignableFrom(type)
            || typeof(SettingDefinitionProvider).IsAssignableFrom(type)
            || typeof(IRepository).IsAssignableFrom(type)
            || isJob != null
            || interfaces.Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ILocalEventHandler<>));
        if (!byConvention) return;

        var life = lifetime ?? ServiceLifetime.Transient;
        services.Add(new ServiceDescriptor(type, sp => Create(sp, type), life));
        // ABP by default exposes a class as itself and as the interfaces whose names match it,
        // such as IBookAppService for BookAppService. This stub exposes every implemented
        // interface except the marker and disposable ones.
        var exposed = new HashSet<Type>(interfaces.Where(i => !Markers.Contains(i) && i != typeof(IDisposable) && i != typeof(IAsyncDisposable)));
        if (typeof(SettingDefinitionProvider).IsAssignableFrom(type)) exposed.Add(typeof(SettingDefinitionProvider));
        foreach (var serviceType in exposed)
        {
            services.Add(new ServiceDescriptor(serviceType, sp => sp.GetRequiredService(type), life));
        }
        if (isJob != null) jobs.Jobs[isJob] = type;
    }

    private static Type? FindJobArgs(Type type) =>
        type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IAsyncBackgroundJob<>))?.GetGenericArguments()[0];

    public static object Create(IServiceProvider sp, Type type)
    {
        var instance = ActivatorUtilities.CreateInstance(sp, type);
        InjectProperties(sp, instance);
        return instance;
    }

    /// <summary>
    /// ABP, through Autofac, fills every public settable property of a resolved class that has a
    /// registered service. This stub sets only a property named LazyServiceProvider of type
    /// IAbpLazyServiceProvider.
    /// </summary>
    public static void InjectProperties(IServiceProvider sp, object instance)
    {
        var prop = LazyProps.GetOrAdd(instance.GetType(), t =>
            t.GetProperty("LazyServiceProvider", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) is { } p
            && p.PropertyType == typeof(IAbpLazyServiceProvider) && p.SetMethod != null ? p : null);
        prop?.SetValue(instance, sp.GetRequiredService<IAbpLazyServiceProvider>());
    }
}
