// Stand-in for ABP Framework: object mapping over AutoMapper (profiles by module assembly, validation at start)
namespace Volo.Abp.AutoMapper;

public class AbpAutoMapperOptions
{
    public List<Action<IMapperConfigurationExpression>> Configurators { get; } = new();
    public HashSet<Type> ValidatingProfiles { get; } = new();

    public void AddMaps<TModule>(bool validate = false)
    {
        var assembly = typeof(TModule).Assembly;
        Configurators.Add(c => c.AddMaps(assembly));
        if (!validate) return;
        foreach (var profile in GetTypes(assembly).Where(t => typeof(Profile).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition))
        {
            ValidatingProfiles.Add(profile);
        }
    }


    private static IEnumerable<Type> GetTypes(Assembly assembly)
    {
        try { return assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null)!; }
    }
}

public class MapperAccessor
{
    private readonly Lazy<(MapperConfiguration Configuration, IMapper Mapper)> _mapper;

    public MapperAccessor(IOptions<AbpAutoMapperOptions> options, IServiceProvider serviceProvider)
    {
        // The mapper is built and validated on first use of Mapper or on a call to Validate. ABP
        // builds and validates it while the application initializes.
        _mapper = new Lazy<(MapperConfiguration, IMapper)>(() =>
        {
            var expression = new MapperConfigurationExpression();
            expression.ConstructServicesUsing(t => ActivatorUtilities.GetServiceOrCreateInstance(serviceProvider, t));
            foreach (var configure in options.Value.Configurators) configure(expression);
            var configuration = new MapperConfiguration(expression);
            foreach (var profile in options.Value.ValidatingProfiles)
            {
                ((IGlobalConfiguration)configuration).AssertConfigurationIsValid(profile.FullName!);
            }
            return (configuration, configuration.CreateMapper(t => ActivatorUtilities.GetServiceOrCreateInstance(serviceProvider, t)));
        });
    }

    public IMapper Mapper => _mapper.Value.Mapper;
    public void Validate() => _ = _mapper.Value;
}

public class AutoMapperObjectMapper(MapperAccessor accessor) : IObjectMapper
{

    public virtual TDestination Map<TSource, TDestination>(TSource source) => accessor.Mapper.Map<TSource, TDestination>(source);
    public virtual TDestination Map<TSource, TDestination>(TSource source, TDestination destination) => accessor.Mapper.Map(source, destination);
}

public class AutoMapperObjectMapper<TContext> : AutoMapperObjectMapper, IObjectMapper<TContext>
{
    public AutoMapperObjectMapper(MapperAccessor accessor) : base(accessor) { }
}

public static class AutoMapperExpressionExtensions
{
    public static IMappingExpression<TDestination, TMember> Ignore<TDestination, TMember, TResult>(
        this IMappingExpression<TDestination, TMember> mappingExpression, Expression<Func<TMember, TResult>> destinationMember) =>
        mappingExpression.ForMember(destinationMember, options => options.Ignore());
}
