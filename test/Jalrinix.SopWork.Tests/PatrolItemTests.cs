using System.Text.Json;
using Jalrinix.SopWork.PatrolModels;
using Jalrinix.SopWork.WorkFlows;
using Jalrinix.SopWork.Works;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.Tests;

/// <summary>
/// All tests in this class share one host and database, so they check relative numbers or narrow
/// lists to their own ids.
/// </summary>
public class PatrolItemTests : IClassFixture<SopWorkHost>
{
    private readonly SopWorkHost _host;
    private readonly HttpClient _client;

    public PatrolItemTests(SopWorkHost host)
    {
        _host = host;
        _client = host.User();
    }

    private async Task<Guid> Item(string name) => (await _client.CallAsync("patrol-item/create", new { input = new { itemName = name, itemKey = name } })).Id();

    /// <summary>
    /// Every rename sends the same key "K"; only the name differs between calls.
    /// </summary>
    private Task Rename(Guid id, string name) => _client.CallAsync("patrol-item/update", new { id, input = new { itemName = name, itemKey = "K" } });

    private Task<JsonElement> Warn(Guid patrolItemId, string warnName, int? sortNum = null) =>
        _client.CallAsync("patrol-item-warn/create", new { input = new { patrolItemId, warnName, sortNum, expression = "x>1" } });

    [Fact]
    public async Task Create_numbers_codes_and_sorts_of_the_day()
    {
        var first = await _client.CallAsync("patrol-item/create", new { input = new { itemName = "压力", itemKey = "P" } });
        var second = await _client.CallAsync("patrol-item/create", new { input = new { itemName = "温度", itemKey = "T" } });
        // Codes are ITEM-, the local date as yyMMdd, a dash and a four-digit serial, so serial 7
        // is followed by 0008.
        var prefix = $"ITEM-{DateTime.Now:yyMMdd}-";
        Assert.StartsWith(prefix, first.GetProperty("itemCode").GetString());
        // The serial is parsed, not fixed, because other tests in this class also create items.
        var n1 = int.Parse(first.GetProperty("itemCode").GetString()![prefix.Length..]);
        Assert.Equal(prefix + (n1 + 1).ToString("D4"), second.GetProperty("itemCode").GetString());
        Assert.Equal(first.GetProperty("sortNum").GetInt32() + 1, second.GetProperty("sortNum").GetInt32());
    }

    [Fact]
    public async Task Update_stamps_a_new_version_keeps_code_and_get_orders_warns()
    {
        var id = await Item("流量");
        var code = (await _client.CallAsync("patrol-item/get", new { id })).GetProperty("itemCode").GetString();
        await Rename(id, "流量计");
        var v1 = (await _client.CallAsync("patrol-item/get", new { id })).GetProperty("version").GetString();
        await Rename(id, "流量表");
        var got = await _client.CallAsync("patrol-item/get", new { id });
        Assert.NotNull(v1);
        Assert.NotEqual(v1, got.GetProperty("version").GetString());
        Assert.Equal(code, got.GetProperty("itemCode").GetString());
        // Warns are created in the order 2, 0, 1 with explicit sortNums, so get has to sort them
        // itself.
        foreach (var n in new[] { 2, 0, 1 }) await Warn(id, "w" + n, n);
        got = await _client.CallAsync("patrol-item/get", new { id });
        Assert.Equal(["w0", "w1", "w2"], got.GetProperty("warns").EnumerateArray().Select(w => w.GetProperty("warnName").GetString()));
        // Passing false skips the 0..n-1 sortNum check, which a filtered slice cannot meet.
        Assert.Equal([id], await _client.Sorted("patrol-item", new { keyWords = "流量表" }, false));
        // The itemName filter matches whole names: "流量" no longer finds the renamed "流量表".
        Assert.Empty(await _client.Sorted("patrol-item", new { itemName = "流量" }, false));
    }

    [Fact]
    public async Task Batch_sort_moves_the_source_before_or_after_the_target_and_renumbers_all()
    {
        var a = await Item("甲"); var b = await Item("乙"); var c = await Item("丙");
        // Position -1 puts the source just before the target: c, a, b.
        await _client.CallAsync("patrol-item/update-batch-sort", new { dto = new { targetId = a, sourceId = c, position = -1 } });
        // maxResultCount 500 loads every item in the class, so renumbering is checked over all of
        // them; Intersect keeps list order for this test's three.
        Assert.Equal([c, a, b], (await _client.Sorted("patrol-item", new { sorting = "sortNum", maxResultCount = 500 })).Intersect([a, b, c]));
        // Position 1 puts the source just after the target, so c goes behind b.
        await _client.CallAsync("patrol-item/update-batch-sort", new { dto = new { targetId = b, sourceId = c, position = 1 } });
        Assert.Equal([a, b, c], (await _client.Sorted("patrol-item", new { sorting = "sortNum", maxResultCount = 500 })).Intersect([a, b, c]));
        // With position 0 and b already after a, the order stays a, b, c.
        await _client.CallAsync("patrol-item/update-batch-sort", new { dto = new { targetId = a, sourceId = b, position = 0 } });
        Assert.Equal([a, b, c], (await _client.Sorted("patrol-item", new { sorting = "sortNum", maxResultCount = 500 })).Intersect([a, b, c]));
    }

    [Fact]
    public async Task Sync_item_data_pushes_the_item_by_type_and_copies_its_alert_configurations()
    {
        var p = await Item("液位");
        await _client.Alert(p, "c1");
        var model = (await _client.CallAsync("patrol-model/create", new { input = new { modelName = "同步" } })).Id();
        await _client.CallAsync("patrol-model/batch-item", new { id = model, dto = new { itemIds = new[] { p } } });
        var mi = (await _client.CallAsync("patrol-model/get", new { id = model })).GetProperty("items")[0].Id();
        // The work item starts as "旧", so a name that is still "旧" shows that a sync did not reach
        // it.
        var wi = await _host.AddWork(p);
        await _client.Alert(p, "c2");
        await _client.Alert(p, "c3", receive: false);
        async Task Check(string modelItem, string workItem)
        {
            Assert.Equal(modelItem, (await _client.CallAsync("patrol-model-item/get", new { id = mi })).GetProperty("itemName").GetString());
            using var scope = _host.Services.CreateScope();
            Assert.Equal(workItem, (await scope.ServiceProvider.GetRequiredService<IRepository<WorkItem, Guid>>().GetAsync(wi)).ItemName);
        }
        // Type 1 pushes only to model items, 2 only to work items and 0 to both; each row gives
        // the names expected afterwards.
        foreach (var (type, name, modelItem, workItem) in new[] { (1, "L1", "L1", "旧"), (2, "L2", "L1", "L2"), (0, "L3", "L3", "L3") })
        {
            await Rename(p, name);
            await _client.CallAsync("patrol-item/sync-item-data", new { dto = new { itemId = p, type } });
            await Check(modelItem, workItem);
        }
        // Copies are regrouped under the target id, and the id inside the expression changes with
        // them: "{p}>5" becomes "{mi}>5". c3, which has no receives, is copied too, and repeated
        // syncs leave a single copy of each.
        Assert.Equal([$"c1:{mi}>5", $"c2:{mi}>5", $"c3:{mi}>5"], await _client.Alerts(mi));
        Assert.Equal([$"c1:{wi}>5", $"c2:{wi}>5", $"c3:{wi}>5"], await _client.Alerts(wi));
        await Rename(p, "L4");
        // sync-item refreshes only the given model item, so the work item keeps L3.
        await _client.CallAsync("patrol-item/sync-item", new { input = new { patrolModelItemId = mi } });
        await Check("L4", "L3");
    }

    [Fact]
    public async Task Warns_number_per_item_reorder_within_their_item_and_filter()
    {
        var a = await Item("振动"); var b = await Item("噪声");
        var w = new List<Guid>();
        for (var i = 0; i < 3; i++) w.Add((await Warn(a, "振" + i)).Id());
        // Numbering is per item: b's first warn gets 0 although a already has three.
        Assert.Equal(0, (await Warn(b, "噪")).GetProperty("sortNum").GetInt32());
        await _client.CallAsync("patrol-item-warn/update-batch-sort", new { id = a, dto = new { targetId = w[0], sourceId = w[2], position = -1 } });
        Assert.Equal([w[2], w[0], w[1]], await _client.Sorted("patrol-item-warn", new { patrolItemId = a, sorting = "sortNum" }));
        await _client.CallAsync("patrol-item-warn/update", new { id = w[1], input = new { patrolItemId = a, warnName = "高", sortNum = 2, warnLevel = 3 } });
        Assert.Equal([w[1]], await _client.Sorted("patrol-item-warn", new { patrolItemId = a, warnLevel = 3 }, false));
        await _client.CallAsync("patrol-item-warn/delete", new { id = w[0] });
        // After this delete only the order is checked, not that sortNums run from 0.
        Assert.Equal([w[2], w[1]], await _client.Sorted("patrol-item-warn", new { patrolItemId = a, sorting = "sortNum" }, false));
    }
}

public static class PatrolApi
{
    /// <summary>
    /// Returns ids in list order. With renumbered set, it also asserts that sortNums are exactly
    /// 0..n-1, so use that only on a complete list.
    /// </summary>
    public static async Task<List<Guid>> Sorted(this HttpClient client, string service, object input, bool renumbered = true)
    {
        var items = (await client.CallAsync(service + "/get-list", new { input })).GetProperty("items").EnumerateArray().ToList();
        if (renumbered) Assert.Equal(Enumerable.Range(0, items.Count), items.Select(x => x.GetProperty("sortNum").GetInt32()));
        return items.Select(x => x.Id()).ToList();
    }

    /// <summary>
    /// The group name is the id passed in and the expression is "{id}&gt;5". With receive false,
    /// the receives array is sent empty.
    /// </summary>
    public static Task Alert(this HttpClient client, Guid group, string name, bool receive = true) => client.CallAsync("alert-configuration/create-group-and-config", new
    {
        input = new { groupDisplayName = "g", createUpdateAlertConfiguration = new { groupName = $"{group}", name, expression = $"{group}>5", isEnabled = true, alertConfigurationReceives = new[] { new { isEnabled = true } }.Take(receive ? 1 : 0) } }
    });

    /// <summary>
    /// Gives "name:expression" for each configuration in the group, e.g. "c1:{id}&gt;5".
    /// </summary>
    public static async Task<string[]> Alerts(this HttpClient client, Guid group) =>
        (await client.CallAsync("alert-configuration/get-list-by-group-name", new { input = new { groupName = $"{group}" } })).GetProperty("items")
        .EnumerateArray().Select(x => $"{x.GetProperty("name")}:{x.GetProperty("expression")}").ToArray();

    /// <summary>
    /// Writes through the repository with autosave, so the rows exist before the next request;
    /// returns the id of the work's only item.
    /// </summary>
    public static async Task<Guid> AddWork(this SopWorkHost host, Guid itemId, Guid? modelId = null)
    {
        var work = new Work { Items = { new WorkItem { ItemId = itemId, ItemName = "旧" } } };
        // A model id given here marks that model as used, which the delete refusal in
        // PatrolModelTests relies on.
        work.SetModel(PatrolModelType.General, modelId);
        using var scope = host.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IRepository<WorkFlow, Guid>>().InsertAsync(new WorkFlow { Works = { work } }, true);
        return work.Items[0].Id;
    }
}
