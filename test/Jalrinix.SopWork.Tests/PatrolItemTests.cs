namespace Jalrinix.SopWork.Tests;

public class PatrolItemTests : IClassFixture<SopWorkHost>
{
    private readonly HttpClient _client;

    public PatrolItemTests(SopWorkHost host)
    {
        _client = host.User();
    }

    [Fact]
    public async Task Create_numbers_codes_and_sorts_of_the_day()
    {
        var first = await _client.CallAsync("patrol-item/create", new { input = new { itemName = "压力", itemKey = "P" } });
        var second = await _client.CallAsync("patrol-item/create", new { input = new { itemName = "温度", itemKey = "T" } });
        var prefix = $"ITEM-{DateTime.Now:yyMMdd}-";
        Assert.StartsWith(prefix, first.GetProperty("itemCode").GetString());
        var n1 = int.Parse(first.GetProperty("itemCode").GetString()![prefix.Length..]);
        Assert.Equal(prefix + (n1 + 1).ToString("D4"), second.GetProperty("itemCode").GetString());
        Assert.Equal(first.GetProperty("sortNum").GetInt32() + 1, second.GetProperty("sortNum").GetInt32());
    }
}
