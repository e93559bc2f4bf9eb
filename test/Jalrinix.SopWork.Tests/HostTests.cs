using System.Net;

namespace Jalrinix.SopWork.Tests;

public class HostTests : IClassFixture<SopWorkHost>
{
    private readonly SopWorkHost _host;

    public HostTests(SopWorkHost host)
    {
        _host = host;
    }

    [Fact]
    public async Task Serves_the_services_by_convention_and_answers_errors()
    {
        var client = _host.User();
        Assert.Equal(0, (await client.CallAsync("work-flow/get-list", new { input = new { } })).GetProperty("totalCount").GetInt32());
        // A bare create route is not served for work flows; that create route carries the DTO
        // name, as in WorkFlowPointTests.
        await client.RefusedAsync("work-flow/create", new { input = new { } }, HttpStatusCode.NotFound);
        await client.RefusedAsync("patrol-item/get", new { id = Guid.NewGuid() }, HttpStatusCode.NotFound);
        await _host.CreateClient().RefusedAsync("patrol-item/get-list", new { input = new { } }, HttpStatusCode.Unauthorized);
        // An id that is not a Guid fails binding with 400; only the status is checked.
        var (status, _) = await client.SendAsync("patrol-item/get", new { id = "not-a-guid" });
        Assert.Equal(HttpStatusCode.BadRequest, status);
    }
}
