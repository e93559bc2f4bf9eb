// Stand-in for ABP Framework: extension methods in BCL namespaces (ABP's string/collection/queryable helpers, service registration, application boot)
namespace System
{
    public static class AbpStringExtensions
    {
        public static bool IsNullOrEmpty(this string? str) => string.IsNullOrEmpty(str);
        public static bool IsNullOrWhiteSpace(this string? str) => string.IsNullOrWhiteSpace(str);
    }
}

namespace System.Collections.Generic
{
    public static class AbpCollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this ICollection<T>? source) => source == null || source.Count <= 0;
    }

    public static class AbpEnumerableExtensions
    {
        public static string JoinAsString(this IEnumerable<string> source, string separator) => string.Join(separator, source);
    }
}

namespace System.Linq
{
    public static class AbpQueryableExtensions
    {
        public static IQueryable<T> WhereIf<T>(this IQueryable<T> query, bool condition, Expression<Func<T, bool>> predicate) =>
            condition ? query.Where(predicate) : query;

        public static TQueryable WhereIf<T, TQueryable>(this TQueryable query, bool condition, Expression<Func<T, bool>> predicate) where TQueryable : IQueryable<T> =>
            condition ? (TQueryable)query.Where(predicate) : query;
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpAutoMapperServiceCollectionExtensions
    {
        public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services) =>
            services.AddTransient<IObjectMapper<TContext>, AutoMapperObjectMapper<TContext>>();
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpEfCoreServiceCollectionExtensions
    {
        public static IServiceCollection AddAbpDbContext<TDbContext>(this IServiceCollection services, Action<DbContextOptionsBuilder>? optionsAction = null)
            where TDbContext : AbpDbContext<TDbContext>
        {
            // ABP's AddAbpDbContext takes an action on its own registration options, such as for
            // default repositories, while this stub passes a DbContextOptionsBuilder action
            // straight to AddDbContext and builds each scoped context through a factory that also
            // hands it to the unit-of-work manager.
            services.AddDbContext<TDbContext>(options => optionsAction?.Invoke(options));
            services.Replace(ServiceDescriptor.Scoped(sp =>
            {
                var context = ActivatorUtilities.CreateInstance<TDbContext>(sp);
                ((IAbpDbContextInternals)context).ServiceProvider = sp;
                (sp.GetService<IUnitOfWorkManager>() as UnitOfWorkManager)?.Track(context);
                return context;
            }));
            services.AddScoped<IEfCoreDbContext>(sp => sp.GetRequiredService<TDbContext>());
            return services;
        }
    }
}

namespace Microsoft.AspNetCore.Builder
{
    public static class AbpApplicationBuilderExtensions
    {
        public static async Task AddApplicationAsync<TStartupModule>(this WebApplicationBuilder builder) where TStartupModule : AbpModule =>
            await AbpBootstrapper.ConfigureServicesAsync(builder.Services, builder.Configuration, typeof(TStartupModule));

        public static Task InitializeApplicationAsync(this IApplicationBuilder app) =>
            AbpBootstrapper.InitializeAsync(app.ApplicationServices, app);

        public static IApplicationBuilder GetApplicationBuilder(this ApplicationInitializationContext context) =>
            context.ApplicationBuilder as IApplicationBuilder ?? throw new Volo.Abp.AbpException("There is no IApplicationBuilder in this context.");
    }
}
