// Stand-in for Jalrinix.AlertConfig: alert configuration service; groups and configurations kept in memory
using Jalrinix.AlertConfig.Configurations.Dtos;
using Jalrinix.AlertConfig.Groups.Dtos;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.AlertConfig.Configurations;

public interface IAlertConfigurationAppService : IApplicationService
{
    Task<ListResultDto<AlertConfigurationDto>> GetListByGroupNameAsync(GetListByGroupNameRequestDto input);

    Task ChangeGroupAndConfigurationsAsync(GroupAndConfigurationsInput input);

    Task<AlertConfigurationDto> CreateGroupAndConfigAsync(AlertConfigurationOneTimeDto input);

    Task<ListResultDto<AlertConfigurationDataDto>> GetValidConfigListAsync(Guid deviceId, int severityLevel);

    Task<AlertConfigurationOneTimeDto?> GetOnetimeConfigAsync(Guid alertConfigurationId, Guid entityId);
}

public class AlertConfigurationStore : ISingletonDependency
{
    public object Sync { get; } = new();
    public Dictionary<string, AlertGroupInput> Groups { get; } = [];
    public List<AlertConfigurationDto> Configurations { get; } = [];
}

public class AlertConfigurationAppService : ApplicationService, IAlertConfigurationAppService
{
    private readonly AlertConfigurationStore _store;

    public AlertConfigurationAppService(AlertConfigurationStore store)
    {
        _store = store;
    }

    public Task<ListResultDto<AlertConfigurationDto>> GetListByGroupNameAsync(GetListByGroupNameRequestDto input)
    {
        lock (_store.Sync)
        {
            return Task.FromResult(new ListResultDto<AlertConfigurationDto>(Find(x => x.GroupName == input.GroupName
                && (input.IsEnabled == null || x.IsEnabled == input.IsEnabled)
                && (input.IsBackground == null || x.IsBackground == input.IsBackground))));
        }
    }

    public Task ChangeGroupAndConfigurationsAsync(GroupAndConfigurationsInput input)
    {
        lock (_store.Sync)
        {
            if (input.Group != null)
            {
                var fields = input.Group.Fields ?? [];
                var group = SaveGroup(input.Group.Name, input.Group.DisplayName, fields.Where(x => !x.IsDelete));
                group.Description = input.Group.Description;
                group.Fields.RemoveAll(x => fields.Any(f => f.IsDelete && f.Name == x.Name));
            }

            foreach (var item in input.AlertConfigurations ?? [])
            {
                if (item.IsDelete)
                {
                    _store.Configurations.RemoveAll(x => x.Id == item.Id);
                }
                else
                {
                    Save(item, item.Id, input.Group?.Name);
                }
            }
        }

        return Task.CompletedTask;
    }

    public Task<AlertConfigurationDto> CreateGroupAndConfigAsync(AlertConfigurationOneTimeDto input)
    {
        var configuration = input.CreateUpdateAlertConfiguration ?? throw new UserFriendlyException("告警配置不能为空");
        lock (_store.Sync)
        {
            SaveGroup(configuration.GroupName, input.GroupDisplayName, input.AlertGroupFields ?? []);
            return Task.FromResult(ToDto(Save(configuration, input.AlertConfigurationId, null)));
        }
    }

    public Task<ListResultDto<AlertConfigurationDataDto>> GetValidConfigListAsync(Guid deviceId, int severityLevel)
    {
        lock (_store.Sync)
        {
            var items = Find(x => x.GroupName == deviceId.ToString() && x.IsEnabled && (severityLevel < 0 || x.SeverityLevel == severityLevel))
                .Select(x => new AlertConfigurationDataDto { AlertConfigurationDatainfo = x })
                .ToList();
            return Task.FromResult(new ListResultDto<AlertConfigurationDataDto>(items));
        }
    }

    public Task<AlertConfigurationOneTimeDto?> GetOnetimeConfigAsync(Guid alertConfigurationId, Guid entityId)
    {
        lock (_store.Sync)
        {
            var source = _store.Configurations.FirstOrDefault(x => x.Id == alertConfigurationId);
            if (source == null)
            {
                return Task.FromResult<AlertConfigurationOneTimeDto?>(null);
            }

            var groupName = entityId.ToString();
            var copy = _store.Configurations.FirstOrDefault(x => x.GroupName == groupName && x.Name == source.Name);
            var sourceGroup = _store.Groups.GetValueOrDefault(source.GroupName ?? "");
            var configuration = JalrinixJson.Map<CreateUpdateAlertConfigurationDto>(copy ?? source);
            configuration.GroupName = groupName;
            return Task.FromResult<AlertConfigurationOneTimeDto?>(new AlertConfigurationOneTimeDto
            {
                AlertConfigurationId = copy?.Id,
                GroupDisplayName = (_store.Groups.GetValueOrDefault(groupName) ?? sourceGroup)?.DisplayName,
                CreateUpdateAlertConfiguration = configuration,
                AlertGroupFields = (sourceGroup?.Fields ?? []).Select(JalrinixJson.Map<CreateUpdateAlertGroupFieldDto>).ToList()
            });
        }
    }

    private List<AlertConfigurationDto> Find(Func<AlertConfigurationDto, bool> predicate) =>
        _store.Configurations.Where(predicate).Select(ToDto).ToList();

    private AlertConfigurationDto ToDto(AlertConfigurationDto configuration)
    {
        var dto = JalrinixJson.Copy(configuration);
        var fields = _store.Groups.GetValueOrDefault(dto.GroupName ?? "")?.Fields ?? [];
        dto.FieldName = (fields.FirstOrDefault(x => dto.Expression?.Contains(x.Name) == true) ?? fields.FirstOrDefault())?.Name;
        return dto;
    }

    private AlertGroupInput SaveGroup(string name, string? displayName, IEnumerable<object> fields)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new UserFriendlyException("告警分组名称不能为空");
        }

        if (!_store.Groups.TryGetValue(name, out var group))
        {
            _store.Groups[name] = group = new AlertGroupInput { Name = name };
        }

        group.DisplayName = displayName ?? group.DisplayName;
        foreach (var field in fields.Select(JalrinixJson.Map<AlertGroupFieldInput>))
        {
            group.Fields.RemoveAll(x => x.Name == field.Name);
            group.Fields.Add(field);
        }

        return group;
    }

    private AlertConfigurationDto Save(AlertConfigurationBaseDto input, Guid? id, string? groupName)
    {
        var configuration = JalrinixJson.Map<AlertConfigurationDto>(input);
        configuration.GroupName ??= groupName;
        configuration.Id = id ?? Guid.NewGuid();
        var index = _store.Configurations.FindIndex(x => x.Id == configuration.Id);
        if (index < 0)
        {
            _store.Configurations.Add(configuration);
        }
        else
        {
            _store.Configurations[index] = configuration;
        }

        return configuration;
    }
}
