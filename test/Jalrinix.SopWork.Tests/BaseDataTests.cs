using System.Net;
using System.Text.Json;

namespace Jalrinix.SopWork.Tests;

public class BaseDataTests : IClassFixture<SopWorkHost>
{
    private readonly HttpClient _c;

    public BaseDataTests(SopWorkHost host) => _c = host.User();

    private async Task<int> Count(object input) => (await _c.CallAsync("base-data/get-list", new { input })).GetProperty("totalCount").GetInt32();

    [Fact]
    public async Task Crud_filters_under_a_parent_and_refuses_a_node_as_its_own_parent()
    {
        var root = await _c.CallAsync("base-data/create", new { input = new { name = "区域", code = "R" } });
        // Create returns a null code although "R" was sent; only the update below gives a node a
        // code.
        Assert.Equal(JsonValueKind.Null, root.GetProperty("code").ValueKind);
        var id = root.Id();
        var child = (await _c.CallAsync("base-data/create", new { input = new { parentId = id, name = "泵房" } })).Id();
        await _c.CallAsync("base-data/update", new { id = child, input = new { parentId = id, name = "泵房一", code = "B1" } });
        Assert.Equal("B1", (await _c.CallAsync("base-data/get", new { id = child })).GetProperty("code").GetString());
        Assert.Equal(1, await Count(new { parentId = id, code = "B1" }));
        Assert.Equal(1, await Count(new { parentId = id, keyWords = "房一" }));
        // The name filter matches whole names, so the old name no longer finds the renamed child,
        // while keyWords above matched a part of it.
        Assert.Equal(0, await Count(new { parentId = id, name = "泵房" }));
        // Without a parentId the list leaves out child nodes, so only top-level nodes such as the
        // root can match.
        Assert.Equal(0, await Count(new { code = "B1" }));
        Assert.Equal(1, await Count(new { name = "区域" }));
        Assert.Equal("ParentId错误!", await _c.RefusedAsync("base-data/update", new { id, input = new { parentId = id, name = "区域" } }));
        await _c.CallAsync("base-data/delete", new { id = child });
        await _c.RefusedAsync("base-data/get", new { id = child }, HttpStatusCode.NotFound);
    }
}
