/*
 * Hosts the application in memory and gives each factory its own temporary SQLite file. It also
 * supplies header-signed clients and POST helpers that every test class uses to call the API and
 * check response statuses.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Jalrinix.SopWork.Tests;

public class SopWorkHost : WebApplicationFactory<Program>
{
    public static readonly Guid UserId = Guid.Parse("3a160000-0000-0000-0000-000000000001");

    private readonly string _database = Path.Combine(Path.GetTempPath(), $"sopwork-test-{Guid.NewGuid():N}.db");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Default", $"Data Source={_database}");
    }

    protected override void Dispose(bool disposing)
    {
        // The server is disposed first, then pooled SQLite connections are cleared so that no
        // pooled handle holds the file when it is deleted.
        base.Dispose(disposing);
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(_database);
    }

    public HttpClient User(Guid? userId = null)
    {
        var client = CreateClient();
        // These headers sign the client in; a client without them is anonymous and gets 401 from
        // authorized routes.
        client.DefaultRequestHeaders.Add("X-User-Id", (userId ?? UserId).ToString());
        client.DefaultRequestHeaders.Add("X-User-Name", "tester");
        return client;
    }
}

public static class Api
{
    public static async Task<(HttpStatusCode Status, JsonElement Body)> SendAsync(this HttpClient client, string path, object? body = null)
    {
        // Every route is posted under /api/sop-work/, with an empty JSON object as the body when
        // body is null.
        var response = await client.PostAsJsonAsync("/api/sop-work/" + path, body ?? new { });
        var text = await response.Content.ReadAsStringAsync();
        // An empty response yields a default JsonElement; Clone keeps the element usable on its
        // own, apart from the parsed document.
        return (response.StatusCode, text.Length == 0 ? default : JsonDocument.Parse(text).RootElement.Clone());
    }

    public static async Task<JsonElement> CallAsync(this HttpClient client, string path, object? body = null)
    {
        var (status, result) = await client.SendAsync(path, body);
        Assert.True(status == HttpStatusCode.OK, $"{path}: {status} {result}");
        return result;
    }

    public static async Task<string> RefusedAsync(this HttpClient client, string path, object? body = null, HttpStatusCode expected = HttpStatusCode.Forbidden)
    {
        var (status, result) = await client.SendAsync(path, body);
        Assert.True(status == expected, $"{path}: {status} {result}");
        // The refused response must carry error.message; without it GetProperty throws.
        return result.GetProperty("error").GetProperty("message").GetString()!;
    }

    public static Guid Id(this JsonElement element) => element.GetProperty("id").GetGuid();
}
