// Stand-in for Jalrinix.Utility: JSON helpers
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Jalrinix.Utility.JsonNet;

public static class JSONHelper
{
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNameCaseInsensitive = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    public static string ToJSON(object obj) => JsonSerializer.Serialize(obj, Options);

    public static T ToObject<T>(this string json) => JsonSerializer.Deserialize<T>(json, Options)!;
}
