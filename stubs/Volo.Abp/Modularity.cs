// Stand-in for ABP Framework: modules, dependency graph, boot of the application and core service registration
namespace Volo.Abp.Modularity;

public abstract class AbpModule
{
    protected internal ServiceConfigurationContext ServiceConfigurationContext { get; internal set; } = default!;

    public virtual void PreConfigureServices(ServiceConfigurationContext context) { }
    public virtual void ConfigureServices(ServiceConfigurationContext context) { }

    public virtual Task ConfigureServicesAsync(ServiceConfigurationContext context)
    {
        ConfigureServices(context);
        return Task.CompletedTask;
    }

    public virtual void OnApplicationInitialization(ApplicationInitializationContext context) { }

    public virtual Task OnApplicationInitializationAsync(ApplicationInitializationContext context)
    {
        OnApplicationInitialization(context);
        return Task.CompletedTask;
    }

    protected void Configure<TOptions>(Action<TOptions> configureOptions) where TOptions : class =>
        ServiceConfigurationContext.Services.Configure(configureOptions);
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class DependsOnAttribute : Attribute
{
    public Type[] DependedTypes { get; }
    public DependsOnAttribute(params Type[] dependedTypes) => DependedTypes = dependedTypes ?? Type.EmptyTypes;
}

public class ServiceConfigurationContext
{
    public IServiceCollection Services { get; }
    public IConfiguration Configuration { get; }

    public ServiceConfigurationContext(IServiceCollection services, IConfiguration configuration)
    {
        Services = services;
        Configuration = configuration;
    }
}

public class ApplicationInitializationContext
{
    public IServiceProvider ServiceProvider { get; }
    internal object? ApplicationBuilder { get; }

    public ApplicationInitializationContext(IServiceProvider serviceProvider, object? applicationBuilder = null)
    {
        ServiceProvider = serviceProvider;
        ApplicationBuilder = applicationBuilder;
    }
}

public class AbpModuleList
{
    public IReadOnlyList<AbpModule> Modules { get; }
    public AbpModuleList(IReadOnlyList<AbpModule> modules) => Modules = modules;
}

internal static class AbpBootstrapper
{
    public static List<Type> SortModules(Type startupModule)
    {
        var result = new List<Type>();
        var visiting = new HashSet<Type>();
        void Visit(Type type)
        {
            // A cycle among DependsOn modules is silently cut off here, while ABP's dependency
            // sort throws on a cyclic dependency.
            if (result.Contains(type) || !visiting.Add(type)) return;
            if (!typeof(AbpModule).IsAssignableFrom(type)) throw new AbpException($"{type.AssemblyQualifiedName} is not an ABP module.");
            foreach (var attr in type.GetCustomAttributes<DependsOnAttribute>(true))
            {
                foreach (var dep in attr.DependedTypes) Visit(dep);
            }
            result.Add(type);
        }
        // Only the startup module and its DependsOn chain are loaded, whereas ABP also adds its
        // kernel module to every application.
        Visit(startupModule);
        return result;
    }

    /// <summary>
    /// Modules get only PreConfigureServices and ConfigureServicesAsync here, while ABP also runs
    /// async pre-configure and post-configure phases.
    /// </summary>
    public static async Task<AbpModuleList> ConfigureServicesAsync(IServiceCollection services, IConfiguration configuration, Type startupModule)
    {
        var modules = SortModules(startupModule).Select(t => (AbpModule)Activator.CreateInstance(t)!).ToList();
        var list = new AbpModuleList(modules);
        services.AddSingleton(list);
        services.AddSingleton(configuration);
        var jobs = new BackgroundJobRegistry();
        services.AddSingleton(jobs);
        AddCoreServices(services);

        var context = new ServiceConfigurationContext(services, configuration);
        foreach (var module in modules)
        {
            module.ServiceConfigurationContext = context;
            module.PreConfigureServices(context);
        }
        var registered = new HashSet<Assembly> { typeof(AbpBootstrapper).Assembly };
        foreach (var module in modules)
        {
            if (registered.Add(module.GetType().Assembly))
            {
                ConventionalRegistrar.RegisterAssembly(services, module.GetType().Assembly, jobs);
            }
            await module.ConfigureServicesAsync(context);
        }
        return list;
    }

    private static void AddCoreServices(IServiceCollection services)
    {
        services.AddOptions();
        services.AddLogging();
        services.AddHttpContextAccessor();
        services.AddDistributedMemoryCache();
        services.TryAddTransient<IAbpLazyServiceProvider, AbpLazyServiceProvider>();
        services.TryAddSingleton<ICurrentPrincipalAccessor, HttpContextCurrentPrincipalAccessor>();
        services.TryAddTransient<ICurrentUser, CurrentUser>();
        services.TryAddTransient<ICurrentTenant, CurrentTenant>();
        services.TryAddSingleton<IGuidGenerator, SequentialGuidGenerator>();
        services.TryAddSingleton<IClock, Clock>();
        services.TryAddSingleton<IJsonSerializer, AbpSystemTextJsonSerializer>();
        services.TryAddSingleton<IDataFilter, DataFilter>();
        services.TryAddSingleton(typeof(IDataFilter<>), typeof(DataFilter<>));
        services.TryAddSingleton(typeof(IDistributedCache<>), typeof(DistributedCache<>));
        services.TryAddSingleton(typeof(IDistributedCache<,>), typeof(DistributedCache<,>));
        services.TryAddSingleton<IAbpDistributedLock, LocalAbpDistributedLock>();
        services.TryAddSingleton<IAsyncQueryableExecuter, AsyncQueryableExecuter>();
        services.TryAddScoped<IUnitOfWorkManager, UnitOfWorkManager>();
        services.TryAddTransient<ILocalEventBus, LocalEventBus>();
        services.TryAddTransient<IBackgroundJobManager, InlineBackgroundJobManager>();
        services.TryAddSingleton<MapperAccessor>();
        services.TryAddTransient<IObjectMapper, AutoMapperObjectMapper>();
        services.TryAddSingleton<ISettingDefinitionManager, SettingDefinitionManager>();
        services.TryAddTransient<ISettingManager, SettingManager>();
        services.TryAddTransient(typeof(IDbContextProvider<>), typeof(DbContextProvider<>));
        services.TryAddTransient(typeof(IRepository<>), typeof(DefaultEfCoreRepository<>));
        services.TryAddTransient(typeof(IReadOnlyRepository<>), typeof(DefaultEfCoreRepository<>));
        services.TryAddTransient(typeof(IBasicRepository<>), typeof(DefaultEfCoreRepository<>));
        services.TryAddTransient(typeof(IRepository<,>), typeof(DefaultEfCoreRepository<,>));
        services.TryAddTransient(typeof(IReadOnlyRepository<,>), typeof(DefaultEfCoreRepository<,>));
        services.TryAddTransient(typeof(IBasicRepository<,>), typeof(DefaultEfCoreRepository<,>));
    }

    /// <summary>
    /// Only OnApplicationInitializationAsync runs for each module, while ABP also calls the pre-
    /// and post-initialization hooks around it.
    /// </summary>
    public static async Task InitializeAsync(IServiceProvider serviceProvider, object? applicationBuilder)
    {
        serviceProvider.GetRequiredService<MapperAccessor>().Validate();
        var context = new ApplicationInitializationContext(serviceProvider, applicationBuilder);
        foreach (var module in serviceProvider.GetRequiredService<AbpModuleList>().Modules)
        {
            await module.OnApplicationInitializationAsync(context);
        }
    }
}
