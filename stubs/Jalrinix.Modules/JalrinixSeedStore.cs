// Stand-in for the Jalrinix products' master data: the seed file (setting Jalrinix:SeedFile) the stand-ins answer from
using System.Text.Json;
using System.Text.Json.Serialization;
using Jalrinix.Basals.BaseDatas.Dtos;
using Jalrinix.DeviceModelManagement.DeviceModels;
using Jalrinix.EquipmentManagement.Devices.Dtos;
using Jalrinix.EquipmentManagement.ExtendProperties.Dtos;
using Microsoft.Extensions.Configuration;
using Volo.Abp.DependencyInjection;

namespace Jalrinix;

public class JalrinixSeedStore : ISingletonDependency
{
    public const string DefaultSeedFile = "stubs/Jalrinix.Modules/seed.json";

    private readonly Lazy<Seed> _seed;

    public JalrinixSeedStore(IConfiguration configuration)
    {
        _seed = new Lazy<Seed>(() => Load(configuration["Jalrinix:SeedFile"] ?? DefaultSeedFile));
    }

    public Seed Data => _seed.Value;

    private static Seed Load(string path)
    {
        var file = path;
        for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); !Path.IsPathRooted(path) && dir != null; dir = dir.Parent)
        {
            file = Path.Combine(dir.FullName, path);
            if (File.Exists(file)) break;
        }

        if (!File.Exists(file))
        {
            throw new FileNotFoundException($"Jalrinix seed file '{path}' not found from '{Directory.GetCurrentDirectory()}'.", path);
        }

        return JsonSerializer.Deserialize<Seed>(File.ReadAllText(file), JalrinixJson.Options)!;
    }

    public class Seed
    {
        public List<Device> Devices { get; set; } = [];
        public List<DeviceModelVersionDto> DeviceModelVersions { get; set; } = [];
        public List<Node> ProductTree { get; set; } = [];
        public List<BaseData> BaseData { get; set; } = [];
        public List<Node> OrganizationUnits { get; set; } = [];
        public List<User> Users { get; set; } = [];
    }

    public class Device : DeviceDto
    {
        public List<DeviceExtendPropertyDto> Properties { get; set; } = [];
    }

    public class BaseData : BaseDataDto
    {
        public string Category { get; set; }
    }

    public class Node
    {
        public Guid Id { get; set; }
        public Guid? DeviceId { get; set; }
        public string Name { get; set; }
        public List<Node> Children { get; set; } = [];

        public IEnumerable<Node> SelfAndDescendants() => Children.SelectMany(x => x.SelfAndDescendants()).Prepend(this);

        public static Node? Find(IEnumerable<Node> roots, Func<Node, bool> predicate) =>
            roots.SelectMany(x => x.SelfAndDescendants()).FirstOrDefault(predicate);
    }

    public class User
    {
        public Guid Id { get; set; }
        public Guid DepartmentId { get; set; }
    }
}

internal static class JalrinixJson
{
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };

    public static T Map<T>(object source) =>
        JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(source, source.GetType(), Options), Options)!;

    public static T Copy<T>(T source) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(source, Options), Options)!;
}
