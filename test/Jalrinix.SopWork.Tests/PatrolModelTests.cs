using System.Net;
using System.Text.Json;

namespace Jalrinix.SopWork.Tests;

public class PatrolModelTests : IClassFixture<SopWorkHost>
{
    private readonly SopWorkHost _host;
    private readonly HttpClient _c;

    public PatrolModelTests(SopWorkHost host)
    {
        _host = host;
        _c = host.User();
    }

    private Task<JsonElement> Model(string modelName) => _c.CallAsync("patrol-model/create", new { input = new { modelName } });

    private async Task<Guid> Item(string itemName) => (await _c.CallAsync("patrol-item/create", new { input = new { itemName } })).Id();

    private Task<JsonElement> ModelItem(Guid patrolModelId, string itemName) =>
        _c.CallAsync("patrol-model-item/create", new { input = new { patrolModelId, itemName, itemKey = itemName } });

    /// <summary>
    /// Replaces the model's items with itemIds and checks that exactly those items come back,
    /// ignoring order, numbered 0..n-1. Returns model item ids in get order.
    /// </summary>
    private async Task<List<Guid>> Batch(Guid id, params Guid[] itemIds)
    {
        await _c.CallAsync("patrol-model/batch-item", new { id, dto = new { itemIds } });
        var items = (await _c.CallAsync("patrol-model/get", new { id })).GetProperty("items").EnumerateArray().ToList();
        Assert.Equal(Enumerable.Range(0, items.Count), items.Select(x => x.GetProperty("sortNum").GetInt32()));
        Assert.Equal(itemIds.Order(), items.Select(x => x.GetProperty("itemId").GetGuid()).Order());
        return items.Select(x => x.Id()).ToList();
    }

    /// <summary>
    /// modelCode is MODE-yyMMdd-NNNN; the third dash-separated part is the serial, e.g. 12 from
    /// ...-0012.
    /// </summary>
    private static int Serial(JsonElement model) => int.Parse(model.GetProperty("modelCode").GetString()!.Split('-')[2]);

    [Fact]
    public async Task Create_codes_and_sorts_filters_and_refuses_deleting_a_used_model()
    {
        var a = await Model("模型甲");
        var b = await Model("模型乙");
        Assert.StartsWith($"MODE-{DateTime.Now:yyMMdd}-", b.GetProperty("modelCode").GetString());
        // Serials and sortNums are compared relatively because other tests in the class also
        // create models.
        Assert.Equal(Serial(a) + 1, Serial(b));
        Assert.Equal(a.GetProperty("sortNum").GetInt32() + 1, b.GetProperty("sortNum").GetInt32());
        await _c.CallAsync("patrol-model/update", new { id = a.Id(), input = new { modelName = "模型丙", sortNum = 900 } });
        Assert.Equal([a.Id()], await _c.Sorted("patrol-model", new { keyWords = "丙" }, false));
        Assert.Equal([b.Id()], await _c.Sorted("patrol-model", new { modelName = "模型乙" }, false));
        // A work linked to a, with an item id that matches no patrol item, is enough to mark a as
        // used.
        await _host.AddWork(Guid.NewGuid(), a.Id());
        Assert.Equal("巡检模型已被使用,不能删除!", await _c.RefusedAsync("patrol-model/delete", new { id = a.Id() }));
        await _c.CallAsync("patrol-model/delete", new { id = b.Id() });
        await _c.RefusedAsync("patrol-model/get", new { id = b.Id() }, HttpStatusCode.NotFound);
        var c = await Model("模型丁");
        // The serial continues past the deleted b instead of reusing its number.
        Assert.Equal(Serial(b) + 1, Serial(c));
        // A new sortNum is the highest existing one plus one: a was set to 900, so the next is
        // 901.
        Assert.Equal(901, c.GetProperty("sortNum").GetInt32());
    }

    [Fact]
    public async Task Get_orders_items_and_flags_those_whose_patrol_item_changed()
    {
        var p = await Item("电流"); var q = await Item("电压");
        var m = (await Model("需同步")).Id();
        await Batch(m, q, p);
        await _c.CallAsync("patrol-item/update", new { id = p, input = new { itemName = "电流2" } });
        var items = (await _c.CallAsync("patrol-model/get", new { id = m })).GetProperty("items").EnumerateArray()
            .ToDictionary(x => x.GetProperty("itemId").GetGuid(), x => x.GetProperty("needSync").GetBoolean());
        // needSync is true only for the item whose patrol item changed after it was added to the
        // model.
        Assert.True(items[p]);
        Assert.False(items[q]);
    }

    [Fact]
    public async Task Batch_item_adds_removes_renumbers_and_copies_alert_configurations()
    {
        var p = new[] { await Item("一"), await Item("二"), await Item("三") };
        await _c.Alert(p[0], "c1");
        var m = (await Model("批量")).Id();
        // An empty itemIds list is refused.
        Assert.Equal("ItemIds不能为空!", await _c.RefusedAsync("patrol-model/batch-item", new { id = m, dto = new { itemIds = Array.Empty<Guid>() } }));
        var first = await Batch(m, p[0], p[1]);
        // Only p[0] had a configuration, and its copy is grouped under the new model item id.
        Assert.Equal([$"c1:{first[0]}>5"], await _c.Alerts(first[0]));
        Assert.Empty(await _c.Alerts(first[1]));
        var second = await Batch(m, p[2], p[1]);
        // The kept p[1] comes first, ahead of the new p[2] even though p[2] was listed first, and
        // it keeps its model item id.
        Assert.Equal(first[1], second[0]);
    }

    [Fact]
    public async Task Batch_sort_reorders_models()
    {
        var a = (await Model("序一")).Id(); var b = (await Model("序二")).Id(); var c = (await Model("序三")).Id();
        // Position 1 moves a just after b.
        await _c.CallAsync("patrol-model/update-batch-sort", new { dto = new { targetId = b, sourceId = a, position = 1 } });
        Assert.Equal([b, a, c], (await _c.Sorted("patrol-model", new { sorting = "sortNum", maxResultCount = 500 })).Intersect([a, b, c]));
    }

    [Fact]
    public async Task Model_item_create_adds_its_patrol_item_numbers_per_model_and_reorders()
    {
        var m = (await Model("明细")).Id();
        var a = await ModelItem(m, "甲"); var b = await ModelItem(m, "乙"); var c = await ModelItem(m, "丙");
        // Numbering is per model: the first item of another model gets 0.
        Assert.Equal(0, (await ModelItem((await Model("另")).Id(), "丁")).GetProperty("sortNum").GetInt32());
        var code = a.GetProperty("itemCode").GetString()!;
        Assert.StartsWith($"ITEM-{DateTime.Now:yyMMdd}-", code);
        // The last four characters are the serial; the next model item's patrol item takes the
        // next one.
        Assert.Equal(int.Parse(code[^4..]) + 1, int.Parse(b.GetProperty("itemCode").GetString()![^4..]));
        // Creating a model item also creates its patrol item, with the same code and name.
        var item = await _c.CallAsync("patrol-item/get", new { id = a.GetProperty("itemId").GetGuid() });
        Assert.Equal((code, "甲"), (item.GetProperty("itemCode").GetString(), item.GetProperty("itemName").GetString()));
        await _c.CallAsync("patrol-model-item/update-batch-sort", new { id = m, dto = new { targetId = a.Id(), sourceId = c.Id(), position = -1 } });
        Assert.Equal([c.Id(), a.Id(), b.Id()], await _c.Sorted("patrol-model-item", new { patrolModelId = m, sorting = "sortNum" }));
        await _c.CallAsync("patrol-model-item/update", new { id = b.Id(), input = new { patrolModelId = m, itemName = "乙二", sortNum = 2 } });
        Assert.Equal([b.Id()], await _c.Sorted("patrol-model-item", new { patrolModelId = m, keyWords = "乙二" }, false));
        await _c.CallAsync("patrol-model-item/delete", new { id = b.Id() });
        // Delete renumbers the rest, so c and a become 0 and 1.
        Assert.Equal([c.Id(), a.Id()], await _c.Sorted("patrol-model-item", new { patrolModelId = m, sorting = "sortNum" }));
    }

    [Fact]
    public async Task Model_item_warns_number_per_item_reorder_and_come_ordered_with_their_item()
    {
        var m = (await Model("预警")).Id();
        var mi = (await ModelItem(m, "甲")).Id();
        var w = new List<Guid>();
        for (var i = 0; i < 3; i++)
            w.Add((await _c.CallAsync("patrol-model-item-warn/create", new { input = new { patrolModelItemId = mi, warnName = "w" + i } })).Id());
        var other = await _c.CallAsync("patrol-model-item-warn/create", new { input = new { patrolModelItemId = (await ModelItem(m, "乙")).Id(), warnName = "x" } });
        Assert.Equal(0, other.GetProperty("sortNum").GetInt32());
        // Position 1 puts w[2] just after w[0].
        await _c.CallAsync("patrol-model-item-warn/update-batch-sort", new { id = mi, dto = new { targetId = w[0], sourceId = w[2], position = 1 } });
        Assert.Equal([w[0], w[2], w[1]], await _c.Sorted("patrol-model-item-warn", new { patrolModelItemId = mi, sorting = "sortNum" }));
        var warns = (await _c.CallAsync("patrol-model-item/get", new { id = mi })).GetProperty("warns").EnumerateArray();
        // Get returns the model item's warns in sort order.
        Assert.Equal([w[0], w[2], w[1]], warns.Select(x => x.Id()));
        await _c.CallAsync("patrol-model-item-warn/update", new { id = w[1], input = new { patrolModelItemId = mi, warnName = "高", warnLevel = 2, sortNum = 2 } });
        Assert.Equal([w[1]], await _c.Sorted("patrol-model-item-warn", new { patrolModelItemId = mi, warnLevel = 2 }, false));
        await _c.CallAsync("patrol-model-item-warn/delete", new { id = w[1] });
        // The remaining warns are renumbered from 0 after the delete.
        Assert.Equal([w[0], w[2]], await _c.Sorted("patrol-model-item-warn", new { patrolModelItemId = mi, sorting = "sortNum" }));
    }
}
