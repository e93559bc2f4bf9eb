/*
 * Exposes application service interfaces as HTTP POST endpoints through reflection. At start-up,
 * BuildRoutes scans the given assemblies for non-generic IApplicationService interfaces registered
 * in DI and builds case-insensitive kebab-case keys. A single catch-all route then looks up the
 * key on each request. InvokeAsync binds JSON body properties to parameters by name, checks
 * Authorize attributes, runs the method inside a unit of work and writes the result as JSON. Any
 * exception is mapped to a status code and written through WriteErrorAsync.
 */
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Uow;

namespace Jalrinix.SopWork;

public static class ApplicationServiceEndpoints
{
    /// <summary>
    /// Web defaults give case-insensitive camelCase names. Numbers may also arrive as strings, and
    /// enums may be sent by name.
    /// </summary>
    private static readonly JsonSerializerOptions ReadOptions = new(JsonSerializerDefaults.Web)
    {
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>
    /// Reference cycles among loaded navigations are cut off instead of failing serialisation.
    /// Relaxed escaping leaves non-ASCII text unescaped.
    /// </summary>
    private static readonly JsonSerializerOptions WriteOptions = new(JsonSerializerDefaults.Web)
    {
        ReferenceHandler = ReferenceHandler.IgnoreCycles,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    public static IEndpointRouteBuilder MapApplicationServices(this IEndpointRouteBuilder endpoints, IEnumerable<Assembly> assemblies)
    {
        var routes = BuildRoutes(assemblies, endpoints.ServiceProvider.GetRequiredService<IServiceProviderIsService>());
        // The catch-all {**method} lets keys that carry an overload suffix with a slash match.
        // Example: POST /api/sop-work/work-task-result/get-by-id-and-user-id. An unknown key gives
        // 404.
        endpoints.MapPost("/api/sop-work/{service}/{**method}", (HttpContext context, string service, string method) =>
            routes.TryGetValue($"{service}/{method}", out var route)
                ? InvokeAsync(context, route.Service, route.Method)
                : WriteErrorAsync(context, 404, null, $"No service method '{service}/{method}'."));
        return endpoints;
    }

    private static Dictionary<string, (Type Service, MethodInfo Method)> BuildRoutes(IEnumerable<Assembly> assemblies, IServiceProviderIsService isService)
    {
        // Keys are compared ignoring case. A later method that produces the same key overwrites
        // the earlier entry.
        var routes = new Dictionary<string, (Type, MethodInfo)>(StringComparer.OrdinalIgnoreCase);
        // The assembly check excludes the framework's own interfaces, such as ICrudAppService.
        // Interfaces with no DI registration are skipped.
        var services = assemblies.Distinct().SelectMany(a => a.GetTypes())
            .Where(t => t.IsInterface && !t.IsGenericType && typeof(IApplicationService).IsAssignableFrom(t)
                        && t.Assembly != typeof(IApplicationService).Assembly && isService.IsService(t));
        foreach (var service in services)
        {
            var serviceName = Kebab(Regex.Replace(service.Name, "^I(.*?)(AppService)?$", "$1"));
            // Methods of inherited interfaces, such as the CRUD ones, are added too. The list is
            // deduplicated by name plus parameter types, then grouped by kebab name without the
            // Async suffix.
            var methods = service.GetMethods().Concat(service.GetInterfaces().SelectMany(i => i.GetMethods()))
                .GroupBy(m => m.Name + string.Join(",", m.GetParameters().Select(p => p.ParameterType))).Select(g => g.First())
                .GroupBy(m => Kebab(Regex.Replace(m.Name, "Async$", "")));
            foreach (var group in methods)
            {
                foreach (var method in group)
                {
                    // Only when several overloads share a name does each key get a suffix of
                    // parameter type names. Example: GetAsync(Guid) becomes get/Guid.
                    routes[$"{serviceName}/{group.Key}" + (group.Count() > 1 ? "/" + TypeNames(method) : "")] = (service, method);
                }
            }
        }
        return routes;
    }

    /// <summary>
    /// The CancellationToken is left out. The generic arity marker is cut, so List`1 becomes List.
    /// </summary>
    private static string TypeNames(MethodInfo method) =>
        string.Join("-", method.GetParameters().Where(p => p.ParameterType != typeof(CancellationToken)).Select(p => p.ParameterType.Name.Split('`')[0]));

    /// <summary>
    /// A hyphen goes between a lower-case letter or digit and a capital, and before the last
    /// capital of an upper-case run followed by lower case. Example: GetByIdAndUserId becomes
    /// get-by-id-and-user-id.
    /// </summary>
    private static string Kebab(string name) => Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", "-").ToLowerInvariant();

    private static async Task InvokeAsync(HttpContext context, Type serviceType, MethodInfo method)
    {
        try
        {
            // A body that is empty or only whitespace is treated as an empty object.
            var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
            using var body = JsonDocument.Parse(string.IsNullOrWhiteSpace(text) ? "{}" : text);
            // A root that is not an object throws JsonException, which the catch turns into 400.
            var values = body.RootElement.ValueKind == JsonValueKind.Object ? body.RootElement.EnumerateObject().ToList() : throw new JsonException("The body must be a JSON object.");
            var args = method.GetParameters().Select(p =>
            {
                if (p.ParameterType == typeof(CancellationToken)) return context.RequestAborted;
                // A missing property yields a default JsonProperty whose ValueKind is Undefined,
                // which sends the code on to the fallbacks below.
                var value = values.FirstOrDefault(v => string.Equals(v.Name, p.Name, StringComparison.OrdinalIgnoreCase));
                if (value.Value.ValueKind != JsonValueKind.Undefined) return value.Value.Deserialize(p.ParameterType, ReadOptions);
                // Enum.ToObject gives an enum parameter a value of its own enum type.
                if (p.HasDefaultValue && p.DefaultValue != null) return p.ParameterType.IsEnum ? Enum.ToObject(p.ParameterType, p.DefaultValue) : p.DefaultValue;
                // A parameter with no property and no default gets the type's default. Nullable
                // value types get null, because Activator creates no instance for them.
                return p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null;
            }).ToArray();

            var instance = context.RequestServices.GetRequiredService(serviceType);
            CheckAuthorization(context, instance.GetType(), method);
            object? result = null;
            // CompleteAsync runs only after the awaited call returns without error. An exception
            // skips it and goes straight to the catch.
            using (var uow = context.RequestServices.GetRequiredService<IUnitOfWorkManager>().Begin())
            {
                var returned = method.Invoke(instance, args);
                if (returned is Task task)
                {
                    await task;
                    // For Task<T>, the value is read from the Result property. A plain Task
                    // returns nothing.
                    returned = method.ReturnType.IsGenericType ? method.ReturnType.GetProperty("Result")!.GetValue(task) : null;
                }
                result = returned;
                await uow.CompleteAsync();
            }

            // Methods returning void or Task write no body, so the caller gets a bare success
            // status.
            if (method.ReturnType != typeof(void) && method.ReturnType != typeof(Task))
            {
                context.Response.ContentType = "application/json; charset=utf-8";
                // The result is serialised by its runtime type so that properties of derived types
                // are included.
                await JsonSerializer.SerializeAsync(context.Response.Body, result, result?.GetType() ?? typeof(object), WriteOptions);
            }
        }
        catch (Exception exception)
        {
            // Invoke wraps exceptions thrown synchronously in TargetInvocationException, so it is
            // unwrapped. Faults from an awaited task arrive directly.
            var e = exception is TargetInvocationException { InnerException: { } inner } ? inner : exception;
            // The first matching case wins. Example: an EntityNotFoundException gives 404 with no
            // code, while a BusinessException gives 403 with its own code.
            var (status, code) = e switch
            {
                AbpAuthorizationException a => (401, a.Code),
                EntityNotFoundException => (404, null),
                BusinessException b => (403, b.Code),
                JsonException => (400, null),
                _ => (500, null)
            };
            if (status == 500)
            {
                context.RequestServices.GetRequiredService<ILogger<Program>>().LogError(e, "{Service}.{Method} failed", serviceType.Name, method.Name);
            }
            await WriteErrorAsync(context, status, code, e.Message);
        }
    }

    private static void CheckAuthorization(HttpContext context, Type implementation, MethodInfo method)
    {
        // The interface map finds the implementing method, so an attribute on the class, on that
        // method or on the interface method all count.
        var target = implementation.GetInterfaceMap(method.DeclaringType!);
        var implemented = target.TargetMethods[Array.IndexOf(target.InterfaceMethods, method)];
        var members = new MemberInfo[] { implementation, implemented, method };
        // AllowAnonymous on any of the three wins. Only sign-in is checked, not policies or roles.
        if (members.Any(m => m.IsDefined(typeof(AuthorizeAttribute), true))
            && !members.Any(m => m.IsDefined(typeof(AllowAnonymousAttribute), true))
            && context.User.Identity?.IsAuthenticated != true)
        {
            throw new AbpAuthorizationException("The current user is not signed in.");
        }
    }

    private static Task WriteErrorAsync(HttpContext context, int status, string? code, string message)
    {
        // Once the response has started, for example during body serialisation, the status and
        // body can no longer be changed, so nothing is written.
        if (context.Response.HasStarted) return Task.CompletedTask;
        context.Response.StatusCode = status;
        return context.Response.WriteAsJsonAsync(new { error = new { code, message } }, WriteOptions);
    }
}
