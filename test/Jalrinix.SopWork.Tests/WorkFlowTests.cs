/*
 * Drives the work flow service end to end: CRUD and list filters, nested creation of points,
 * works, items and warns, versioned publishing with snapshots, and building works from patrol
 * models, device objects, submitted data and work orders. Helpers build a patrol model whose one
 * item carries an alert named c1 and create device alert groups. Other helpers insert flows and
 * works straight through repositories. Most checks read the flow back with work-flow/get; the last
 * test reads WorkItem rows from the repository.
 */
using System.Text.Json;
using Jalrinix.SopWork.PatrolModels;
using Jalrinix.SopWork.WorkFlows;
using Jalrinix.SopWork.Works;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.Tests;

public class WorkFlowTests : IClassFixture<SopWorkHost>
{
    /// <summary>
    /// These are object instance ids used as devices. The assertions expect Eq1, Eq3 and Eq4 to
    /// resolve to the codes EQ-001, EQ-003 and EQ-004.
    /// </summary>
    private static readonly Guid Eq1 = Guid.Parse("3a100000-0000-0000-0000-000000000001"), Eq2 = Guid.Parse("3a100000-0000-0000-0000-000000000002"),
        Eq3 = Guid.Parse("3a100000-0000-0000-0000-000000000003"), Eq4 = Guid.Parse("3a100000-0000-0000-0000-000000000004"),
        Eq5 = Guid.Parse("3a100000-0000-0000-0000-000000000005");
    private readonly SopWorkHost _host;
    private readonly HttpClient _client;

    public WorkFlowTests(SopWorkHost host)
    {
        _host = host;
        _client = host.User();
    }

    private Task<JsonElement> Flow(object input) => _client.CallAsync("work-flow/create/CreateUpdateWorkFlowDto", new { input });

    private Task<JsonElement> Get(Guid id) => _client.CallAsync("work-flow/get", new { id });

    private static JsonElement[] A(JsonElement e, string name) => e.GetProperty(name).EnumerateArray().ToArray();

    /// <summary>
    /// JsonElement.ToString gives the raw text for numbers and the plain value for strings, so
    /// numeric fields such as sortNum compare as "1".
    /// </summary>
    private static string? S(JsonElement e, string name) => e.GetProperty(name).ToString();

    /// <summary>
    /// Uses one name as item name, item key and model name, attaches the item to the model and
    /// reads back the generated model item id. Later tests expect every copy of that item to carry
    /// an alert named c1 whose expression is the copy's own item id followed by &gt;5.
    /// </summary>
    private async Task<(Guid Model, Guid Item, Guid ModelItem)> Model(string name)
    {
        var p = (await _client.CallAsync("patrol-item/create", new { input = new { itemName = name, itemKey = name } })).Id();
        var m = (await _client.CallAsync("patrol-model/create", new { input = new { modelName = name } })).Id();
        await _client.CallAsync("patrol-model/batch-item", new { id = m, dto = new { itemIds = new[] { p } } });
        var mi = A(await _client.CallAsync("patrol-model/get", new { id = m }), "items")[0].Id();
        await _client.Alert(mi, "c1");
        return (m, p, mi);
    }

    /// <summary>
    /// The alert group's groupName is the device id as text, with one enabled rule on field whose
    /// expression is field&gt;80; device works are expected to show it as field:field&gt;80.
    /// </summary>
    private Task DeviceAlert(Guid device, string field) => _client.CallAsync("alert-configuration/create-group-and-config", new
    {
        input = new { groupDisplayName = "d", alertGroupFields = new[] { new { name = field } }, createUpdateAlertConfiguration = new { groupName = $"{device}", name = field, expression = field + ">80", isEnabled = true, alertConfigurationReceives = new[] { new { isEnabled = true } } } }
    });

    /// <summary>
    /// Saves a new WorkFlow that holds the work through the repository, skipping the API, so a test
    /// can set a work's model and object directly. Callers read Id and WorkFlowId from the returned
    /// instance.
    /// </summary>
    private async Task<Work> Insert(Work work)
    {
        using var scope = _host.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IRepository<WorkFlow, Guid>>().InsertAsync(new WorkFlow { Works = { work } }, true);
        return work;
    }

    [Fact]
    public async Task Crud_keeps_points_and_get_sorts_them_and_flags_items_whose_patrol_item_changed()
    {
        var (m, p, _) = await Model("N10");
        // Points are sent out of order (sortNum 2, then 1), and get must return them as a, b.
        var f = (await Flow(new { workFlowCode = "F10", workFlowPointDtos = new[] { new { pointCode = "b", sortNum = 2 }, new { pointCode = "a", sortNum = 1 } } })).Id();
        await _client.CallAsync("work-flow/create-works", new { id = f, dto = new { itemIds = new[] { m } } });
        async Task<JsonElement> Item() => A(A(await Get(f), "works")[0], "items")[0];
        Assert.Equal(["a", "b"], A(await Get(f), "points").Select(x => S(x, "pointCode")));
        // needSync is false right after the work copies the patrol item and turns true once that
        // patrol item is renamed.
        Assert.False((await Item()).GetProperty("needSync").GetBoolean());
        await _client.CallAsync("patrol-item/update", new { id = p, input = new { itemName = "N10改", itemKey = "K" } });
        Assert.True((await Item()).GetProperty("needSync").GetBoolean());
        // The update input carries no points, yet both points survive it.
        await _client.CallAsync("work-flow/update", new { id = f, input = new { workFlowCode = "F10", workFlowName = "改" } });
        var got = await Get(f);
        Assert.Equal("改", S(got, "workFlowName"));
        Assert.Equal(2, A(got, "points").Length);
        await _client.CallAsync("work-flow/delete", new { id = f });
        await _client.RefusedAsync("work-flow/get", new { id = f }, System.Net.HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task Get_list_filters_by_code_name_type_object_times_status_and_own_department()
    {
        var dept = Guid.Parse("3a150000-0000-0000-0000-000000000004");
        // a lies in the fixed department, which isCurrentDeptData is expected to treat as the
        // signed-in user's department; b uses a random one.
        var a = (await Flow(new { workFlowCode = "FA10", workFlowName = "甲X10", modelType = "MA10", objectName = "OA10", startTime = new DateTime(2024, 1, 10), status = 1, userDepartmentId = dept })).Id();
        // t is taken between the two creations, so creation-time filters split a before t from b
        // after it; feb sits between the two start times.
        var t = DateTime.Now;
        var b = (await Flow(new { workFlowCode = "FB10", workFlowName = "乙X10", modelType = "MB10", objectName = "OB10", startTime = new DateTime(2024, 3, 10), status = 2, userDepartmentId = Guid.NewGuid() })).Id();
        var feb = new DateTime(2024, 2, 1);
        // Ids are sorted on both sides, so the list order is not checked here.
        async Task Is(object input, params Guid[] ids) =>
            Assert.Equal(ids.Order(), A(await _client.CallAsync("work-flow/get-list", new { input }), "items").Select(x => x.Id()).Order());
        await Is(new { workFlowName = "X10" }, a, b);
        await Is(new { workFlowCode = "FA1" }, a);
        await Is(new { modelType = "MB" }, b);
        await Is(new { objectName = "OA" }, a);
        await Is(new { workFlowName = "X10", endCreationTime = t }, a);
        await Is(new { workFlowName = "X10", startCreationTime = t }, b);
        await Is(new { workFlowName = "X10", startStartTime = feb }, b);
        await Is(new { workFlowName = "X10", endStartTime = feb }, a);
        await Is(new { workFlowName = "X10", status = 2 }, b);
        // Status -1 applies no status filter, so both flows come back.
        await Is(new { workFlowName = "X10", status = -1 }, a, b);
        await Is(new { workFlowName = "X10", isCurrentDeptData = true }, a);
    }

    [Fact]
    public async Task Create_work_flow_builds_sorted_points_works_items_warns_and_edit_replaces_points_with_their_works()
    {
        // Each work has one item whose warns are sent as w2 then w1, so the read-back can show
        // that warns are sorted; the item list travels under the name wrokItems.
        object Work(string code, int sort) => new
        {
            workCode = code, sortNum = sort, modelType = 1, extraProperties = new { k = code },
            wrokItems = new[] { new { itemId = Guid.NewGuid(), itemName = code, isExecute = true, workItemWarns = new[] { new { warnName = "w2", sortNum = 2 }, new { warnName = "w1", sortNum = 1 } } } }
        };
        // P1 holds W2 and W1 (sortNum 2 and 1) and P2 holds W3, which tests the ordering of works
        // across points.
        object Input(string code, bool publish) => new
        {
            workFlowCode = code, isPublishSnapshot = publish,
            workFlowPoints = new[] { new { pointCode = "P1", sortNum = 1, works = new[] { Work("W2", 2), Work("W1", 1) } }, new { pointCode = "P2", sortNum = 2, works = new[] { Work("W3", 3) } } }
        };
        // Both creation routes yield version v.1, but only f asks for isPublishSnapshot, so
        // get-snapshot succeeds for f and is refused with 403 for g.
        var f = (await _client.CallAsync("work-flow/create-work-flow", new { input = Input("F11a", true) })).Id();
        var g = await _client.CallAsync("work-flow/create/CreateWorkFlowDto", new { input = Input("F11b", false) });
        Assert.Equal("v.1", S(g, "currentVersion"));
        Assert.Equal("v.1", S(await _client.CallAsync("work-flow/get-snapshot", new { id = f }), "currentVersion"));
        await _client.RefusedAsync("work-flow/get-snapshot", new { id = g.Id() });
        var got = await Get(f);
        var points = A(got, "points");
        var works = A(got, "works");
        // Works come back sorted by sortNum across the whole flow (W1, W2, W3), and W1 is still
        // linked to the first point.
        Assert.Equal(["W1", "W2", "W3"], works.Select(x => S(x, "workCode")));
        Assert.Equal(points[0].Id(), works[0].GetProperty("workFlowPointId").GetGuid());
        Assert.Equal("W1", S(works[0].GetProperty("extraProperties"), "k"));
        Assert.Equal(1, works[0].GetProperty("modelType").GetInt32());
        var item = A(works[0], "items")[0];
        Assert.True(item.GetProperty("isExecute").GetBoolean());
        Assert.Equal(["w1", "w2"], A(item, "warns").Select(x => S(x, "warnName")));
        // No id is sent, so edit finds the flow by workFlowCode. P2 keeps its old id and is
        // renamed, P1 is dropped together with W1 and W2, and P3 is added, which leaves only W3.
        await _client.CallAsync("work-flow/edit", new { input = new { workFlowCode = "F11a", workFlowName = "改", workFlowPointDtos = new[] { new { pointCode = "P2", pointName = "二", sortNum = 0 }, new { pointCode = "P3", pointName = "三", sortNum = 1 } } } });
        got = await Get(f);
        Assert.Equal("改", S(got, "workFlowName"));
        Assert.Equal([(points[1].Id(), "二"), (A(got, "points")[1].Id(), "三")], A(got, "points").Select(x => (x.Id(), S(x, "pointName"))));
        Assert.Equal(["W3"], A(got, "works").Select(x => S(x, "workCode")));
    }

    [Fact]
    public async Task Publish_numbers_versions_and_snapshots_items_with_their_alert_configurations()
    {
        var (m, _, _) = await Model("S12");
        var f = (await Flow(new { workFlowCode = "F12" })).Id();
        await _client.CallAsync("work-flow/batch-work", new { id = f, dto = new { itemIds = new[] { m } } });
        // publish-snapshot and publish each add a version, so after both the current version is
        // v.2 and the v.1 snapshot can still be fetched.
        await _client.CallAsync("work-flow/publish-snapshot", new { id = f });
        await _client.CallAsync("work-flow/publish", new { id = f });
        Assert.Equal("v.2", S(await Get(f), "currentVersion"));
        var v1 = await _client.CallAsync("work-flow/get-snapshot", new { id = f, version = "v.1" });
        Assert.Equal("v.1", S(v1, "currentVersion"));
        var item = A(A(v1, "works")[0], "items")[0];
        // The v.1 snapshot stores the item's alert configurations, and the c1 expression names the
        // snapshotted item's own id.
        Assert.Equal([$"c1:{item.Id()}>5"], A(item, "alertConfigurations").Select(x => $"{S(x, "name")}:{S(x, "expression")}"));
        Assert.Equal("v.2", S(await _client.CallAsync("work-flow/get-snapshot", new { id = f }), "currentVersion"));
        // An unknown version is refused with the default 403 and a message, not with 404.
        Assert.Equal("无快照", await _client.RefusedAsync("work-flow/get-snapshot", new { id = f, version = "v.9" }));
    }

    [Fact]
    public async Task Batch_work_and_create_works_copy_the_model_items_with_their_alerts_per_work_item()
    {
        var (m, p, _) = await Model("B13");
        var f = (await Flow(new { workFlowCode = "F13", workFlowPointDtos = new[] { new { pointCode = "P" } } })).Id();
        var pt = A(await Get(f), "points")[0].Id();
        // Both routes copy model m into a new work on point pt, so the flow ends with two works;
        // leaving out itemIds is refused on each route.
        foreach (var path in new[] { "batch-work", "create-works" })
        {
            await _client.CallAsync("work-flow/" + path, new { id = f, dto = new { workFlowPointId = pt, itemIds = new[] { m } } });
            Assert.Equal("巡检模型列表不能为空!", await _client.RefusedAsync("work-flow/" + path, new { id = f, dto = new { workFlowPointId = pt } }));
        }
        var works = A(await Get(f), "works");
        Assert.Equal(2, works.Length);
        foreach (var w in works)
        {
            Assert.Equal((m, pt), (w.GetProperty("modelId").GetGuid(), w.GetProperty("workFlowPointId").GetGuid()));
            var wi = Assert.Single(A(w, "items"));
            Assert.Equal(p, wi.GetProperty("itemId").GetGuid());
            // Each work item gets its own c1 alert built from its own id rather than sharing one
            // with the model item or the other work.
            Assert.Equal([$"c1:{wi.Id()}>5"], await _client.Alerts(wi.Id()));
        }
    }

    [Fact]
    public async Task Batch_model_work_from_a_model_makes_one_work_per_object()
    {
        var (m, p, _) = await Model("B14");
        var f = (await Flow(new { workFlowCode = "F14a" })).Id();
        foreach (var path in new[] { "batch-model-work", "batch-create-work-flow-by-dto" })
        {
            // Each route makes one work for the single object and names it from
            // objectInstanceName, which is the route path here so the two works can be told apart.
            await _client.CallAsync("work-flow/" + path, new { id = f, dto = new { modelId = m, objects = new[] { new { objectInstanceId = Eq4, objectInstanceCode = "O", objectInstanceName = path } } } });
            Assert.Equal("对象列表不能为空!", await _client.RefusedAsync("work-flow/" + path, new { id = f, dto = new { modelId = m } }));
        }
        var works = A(await Get(f), "works");
        Assert.Equal(["batch-create-work-flow-by-dto", "batch-model-work"], works.Select(x => S(x, "workName")!).Order());
        foreach (var w in works)
        {
            Assert.Equal((m, Eq4), (w.GetProperty("modelId").GetGuid(), w.GetProperty("objectInstanceId").GetGuid()));
            var wi = Assert.Single(A(w, "items"));
            Assert.Equal(p, wi.GetProperty("itemId").GetGuid());
            Assert.Equal([$"c1:{wi.Id()}>5"], await _client.Alerts(wi.Id()));
        }
    }

    [Fact]
    public async Task Batch_model_work_without_model_makes_a_work_per_device_from_its_tree_with_alerts()
    {
        await DeviceAlert(Eq2, "MotorTemperature");
        await DeviceAlert(Eq3, "OutletTemperature");
        var f = (await Flow(new { workFlowCode = "F14b" })).Id();
        // With modelType 1 and no modelId, each object becomes a device work. sortNum carries on
        // across calls: Eq1 and Eq4 get 1 and 2 in the first call, and Eq3 gets 3 in the second.
        await _client.CallAsync("work-flow/batch-model-work", new { id = f, dto = new { modelType = 1, objects = new[] { new { objectInstanceId = Eq1 }, new { objectInstanceId = Eq4 } } } });
        await _client.CallAsync("work-flow/batch-create-work-flow-by-dto", new { id = f, dto = new { modelType = 1, objects = new[] { new { objectInstanceId = Eq3 } } } });
        var works = A(await Get(f), "works");
        Assert.Equal([("EQ-001", "1"), ("EQ-004", "2"), ("EQ-003", "3")], works.Select(x => (S(x, "objectInstanceCode"), S(x, "sortNum"))));
        Assert.Equal(("一号空压机", "3a100000-0000-0000-0002-000000000001", "3a100000-0000-0000-0001-000000000001", "0"),
            (S(works[0], "workName"), S(works[0], "assetId"), S(works[0], "statusGroupId"), S(works[0], "status")));
        var items = A(works[0], "items");
        // Eq1's work holds 6 items from its device tree, 3 of them marked to execute. The motor
        // item belongs to device Eq2, so it picks up the MotorTemperature alert created for Eq2.
        Assert.Equal(6, items.Length);
        Assert.Equal(3, items.Count(x => x.GetProperty("isExecute").GetBoolean()));
        var motor = items.Single(x => S(x, "itemName") == "电机温度");
        Assert.Equal($"{Eq2}", S(motor.GetProperty("extraProperties"), "deviceId"));
        Assert.Equal(["MotorTemperature:MotorTemperature>80"], await _client.Alerts(motor.Id()));
        var pump = Assert.Single(A(works[2], "items"));
        Assert.Equal("出水温度", S(pump, "itemName"));
        Assert.Equal(["OutletTemperature:OutletTemperature>80"], await _client.Alerts(pump.Id()));
        await DeviceAlert(Eq5, "OutletTemperature");
        // Eq5 becomes the fourth work (index 3). Only its item whose field has an alert for Eq5
        // receives one; its other item gets none.
        await _client.CallAsync("work-flow/batch-model-work", new { id = f, dto = new { modelType = 1, objects = new[] { new { objectInstanceId = Eq5 } } } });
        var spare = A(A(await Get(f), "works")[3], "items");
        Assert.Equal(["OutletTemperature:OutletTemperature>80"], await _client.Alerts(spare.Single(x => S(x, "itemName") == "出水温度").Id()));
        Assert.Empty(await _client.Alerts(spare.Single(x => S(x, "itemName") == "外观检查").Id()));
    }

    [Fact]
    public async Task Sync_from_device_rebuilds_the_items_of_a_device_work_and_refuses_other_works()
    {
        await DeviceAlert(Eq4, "ExhaustPressure");
        // The device work starts with one stale item and is set up as a device-model work on Eq4,
        // while general has no model at all.
        var device = new Work { Items = { new WorkItem { ItemName = "旧" } } };
        device.SetModel(PatrolModelType.Device);
        device.SetObjectInstance(Eq4, "EQ-004", "二号空压机");
        var id = (await Insert(device)).Id;
        var general = (await Insert(new Work())).Id;
        // Both routes rebuild the items from Eq4, so the second run still yields a single 排气压力
        // item with the ExhaustPressure alert.
        foreach (var path in new[] { "work-flow/sync-work-from-device", "work-flow/sync-from-device" })
        {
            var item = Assert.Single(A(await _client.CallAsync(path, new { workId = id }), "items"));
            Assert.Equal(("排气压力", true), (S(item, "itemName"), item.GetProperty("isExecute").GetBoolean()));
            Assert.Equal(["ExhaustPressure:ExhaustPressure>80"], await _client.Alerts(item.Id()));
            Assert.Equal("巡检对象类型不是设备，无法同步", await _client.RefusedAsync(path, new { workId = general }));
        }
        // The stored work keeps only the rebuilt item, and the stale one is gone.
        Assert.Equal(["排气压力"], A(A(await Get(device.WorkFlowId), "works")[0], "items").Select(x => S(x, "itemName")));
    }

    [Fact]
    public async Task Submit_work_creates_a_work_with_the_model_warns_or_edits_the_existing_one()
    {
        var (m, p, mi) = await Model("S16");
        await _client.CallAsync("patrol-model-item-warn/create", new { input = new { patrolModelItemId = mi, warnName = "高", expression = "x>1" } });
        var f = (await Flow(new { workFlowCode = "F16" })).Id();
        // Guid.Empty as id means create, and a real id edits that work; every item takes the work
        // name as its item name.
        object Dto(Guid id, string name, params Guid[] items) => new { id, workFlowId = f, modelId = m, workName = name, items = items.Select(i => new { itemId = i, itemName = name }) };
        foreach (var path in new[] { "work-flow/submit-work-data", "work-flow/submit-work" })
        {
            var made = await _client.CallAsync(path, new { dto = Dto(Guid.Empty, "新", p) });
            var item = Assert.Single(A(made, "items"));
            // Only the warn added to the model item is copied; the c1 alert on that item does not
            // appear as a warn.
            Assert.Equal(["高"], A(item, "warns").Select(x => S(x, "warnName")));
            var edited = await _client.CallAsync(path, new { dto = Dto(made.Id(), "改", p, Guid.NewGuid()) });
            Assert.Equal(made.Id(), edited.Id());
            Assert.Equal(["改", "改"], A(edited, "items").Select(x => S(x, "itemName")));
            // The edit keeps the existing item's id for item p and adds a second item for the new
            // item id.
            Assert.Contains(item.Id(), A(edited, "items").Select(x => x.Id()));
            Assert.Equal("巡检项不能为空!", await _client.RefusedAsync(path, new { dto = Dto(made.Id(), "空") }));
            var free = await _client.CallAsync(path, new { dto = new { workFlowId = f, workName = "无模型", items = new[] { new { itemId = p } } } });
            Assert.Empty(A(Assert.Single(A(free, "items")), "warns"));
        }
        // Each of the two routes leaves one created-then-edited work and one work without a model,
        // which makes 4 works.
        Assert.Equal(4, A(await Get(f), "works").Length);
    }

    [Fact]
    public async Task Batch_model_work_order_adds_chosen_model_items_for_devices_by_code_and_skips_unknown_codes()
    {
        var m = (await _client.CallAsync("patrol-model/create", new { input = new { modelName = "O17", businessId = "BIZ-17" } })).Id();
        // Each model item has parameters a-1|b-2. The saved item keeps the part before each dash
        // followed by a bar, which gives a|b|.
        async Task<Guid> ModelItem(string name) => (await _client.CallAsync("patrol-model-item/create", new { input = new { patrolModelId = m, itemName = name, itemKey = name, parameters = "a-1|b-2" } })).Id();
        var mi = await ModelItem("压");
        await ModelItem("温");
        await DeviceAlert(Eq1, "RunState");
        // The order is a plain work with code BIZ-17 and shift 早班; the new item copies that shift
        // and takes the order's id as WorkOrderId.
        var order = await Insert(new Work { WorkCode = "BIZ-17", WorkShiftName = "早班" });
        // Both objects ask for model item mi, one by the known code EQ-001 and one by EQ-404,
        // which matches no device. So only one item is created, and 温 is never chosen.
        var objects = new[] { new { code = "EQ-001", ids = new[] { mi }, workItemType = 2 }, new { code = "EQ-404", ids = new[] { mi }, workItemType = 2 } };
        await _client.CallAsync("work-flow/batch-model-work-order", new { id = order.Id, dto = new { batchModelWorkObjects = objects } });
        using var scope = _host.Services.CreateScope();
        var item = Assert.Single(await scope.ServiceProvider.GetRequiredService<IRepository<WorkItem, Guid>>().GetListAsync(x => x.WorkId == order.Id));
        Assert.Equal(("a|b|", Eq1, "空压机", 2, "早班", order.Id), (item.ParameterIds, item.DeviceId, item.DeviceClassification, item.WorkItemType, item.WorkShiftName, item.WorkOrderId));
        // The item's stored device extend properties must mention ExhaustPressure, and the item
        // carries exactly one alert configuration with a one-time record.
        Assert.Contains("ExhaustPressure", item.DeviceExtendPropertyStr);
        Assert.NotNull(Assert.Single(item.AlertConfigurations).AlertConfigurationOneTime);
        Assert.Equal("指定工单不存在、见数据无效", await _client.RefusedAsync("work-flow/batch-model-work-order", new { id = order.Id, dto = new { } }));
    }
}
