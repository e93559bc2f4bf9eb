/*
 * Copies the alert configurations of one source group onto each group in a list of target groups.
 * The source group's configurations are read once. For each target, its current configurations are
 * read and one change request is built. That request redefines the group with a single string
 * field. It marks for deletion every target configuration whose name is absent from the source,
 * and adds one entry per source configuration, matched to the target by name. The request is
 * submitted before the next target is handled.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalrinix.AlertConfig.Configurations;
using Jalrinix.AlertConfig.Configurations.Dtos;
using Jalrinix.AlertConfig.Groups;
using Volo.Abp;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.SopWork.AlertConfigurations;

/// <summary>
/// Turns off ABP's automatic remote API exposure for this class.
/// </summary>
[RemoteService(isEnabled: false)]
public class SyncAlertConfigurationHelper : ISyncAlertConfigurationHelper, ITransientDependency
{
    /// <summary>
    /// Used both to read the source and target configurations and to submit each target's change
    /// request.
    /// </summary>
    private readonly IAlertConfigurationAppService _alertConfigurationAppService;

    public SyncAlertConfigurationHelper(IAlertConfigurationAppService alertConfigurationAppService)
    {
        _alertConfigurationAppService = alertConfigurationAppService;
    }

    public async Task SyncAlertConfigurationAsync(string sourceGroupName, List<SyncAlertGroupDto> items)
    {
        // A null or empty list returns before any call, so not even the source group is read.
        if (items.IsNullOrEmpty()) return;

        // Fetched once outside the loop and reused for every target group.
        var sourceAlertConfigurationResult = await _alertConfigurationAppService.GetListByGroupNameAsync(new GetListByGroupNameRequestDto
        {
            GroupName = sourceGroupName,
        }).ConfigureAwait(false);

        var sourceAlertConfigurations = sourceAlertConfigurationResult.Items.ToList();

        foreach (var item in items)
        {
            // The target's existing configurations supply the Ids for updates and the candidates
            // for deletion.
            var selectAlertConfigurationResult = await _alertConfigurationAppService.GetListByGroupNameAsync(new GetListByGroupNameRequestDto
            {
                GroupName = item.GroupName,
            }).ConfigureAwait(false);

            var alertConfigurations = selectAlertConfigurationResult.Items.ToList();

            var groupAndConfigurationsInput = new GroupAndConfigurationsInput
            {
                Group = new AlertGroupInput
                {
                    Name = item.GroupName,
                    DisplayName = item.GroupDisplayName,
                    Description =item.GroupDescription ,
                    Fields = new List<AlertGroupFieldInput>
                    {
                        new AlertGroupFieldInput
                        {
                            // The target's field key becomes the group's only field, and the same
                            // key replaces the source group name in every copied expression.
                            Name = item.FieldName,
                            DisplayName = item.GroupDisplayName,
                            DataType = AlertGroupFieldDataType.String,
                            DefaultValue = null,
                            IsDelete = false,
                        }
                    }
                },
                AlertConfigurations = new List<AlertConfigurationInput>()
            };

            // Names are compared exactly. For example, if the target has A, B and C and the source
            // has A and B, only C is sent for deletion, identified by Id alone.
            var deleteConfigurations = alertConfigurations.Where(x => !sourceAlertConfigurations.Select(p => p.Name).Contains(x.Name)).ToList();
            foreach (var deleteConfiguration in deleteConfigurations)
            {
                groupAndConfigurationsInput.AlertConfigurations.Add(new AlertConfigurationInput
                {
                    Id = deleteConfiguration.Id,
                    IsDelete = true,
                });
            }

            foreach (var sourceAlertConfiguration in sourceAlertConfigurations)
            {
                // Only the first receive rule is copied, and any further receive rules on the
                // source configuration are dropped.
                var sourceAlertConfigurationReceiveItem = sourceAlertConfiguration.AlertConfigurationReceives.FirstOrDefault();

                // A name match keeps the target configuration's Id. With no match, Id stays null.
                var selectAlertConfiguration=alertConfigurations.FirstOrDefault(x => x.Name == sourceAlertConfiguration.Name);

                // Every occurrence of the source configuration's group name in its expression is
                // replaced. For example, "Temp > 30" from group "Temp" with FieldName "Pressure"
                // becomes "Pressure > 30". Tag and entity fields are cleared, not copied.
                groupAndConfigurationsInput.AlertConfigurations.Add(new AlertConfigurationInput
                {
                    Id = selectAlertConfiguration?.Id,
                    IsDelete = false,
                    GroupName = item.GroupName,
                    Name = sourceAlertConfiguration.Name,
                    Expression = sourceAlertConfiguration.Expression.Replace(sourceAlertConfiguration?.GroupName??"", item.FieldName),
                    ExpressionType = sourceAlertConfiguration.ExpressionType,
                    IsEnabled = sourceAlertConfiguration.IsEnabled,
                    IsBackground = sourceAlertConfiguration.IsBackground,
                    MessageTemplate = sourceAlertConfiguration.MessageTemplate,
                    SeverityLevel = sourceAlertConfiguration.SeverityLevel,
                    Tag = null,
                    EntityId = null,
                    EntityTypeName = null,
                    IsMulit = sourceAlertConfiguration.IsMulit,
                    Times = sourceAlertConfiguration.Times,
                    BeforeHours = sourceAlertConfiguration.BeforeHours,
                    JudgmentType = sourceAlertConfiguration.JudgmentType,
                    AlertField = sourceAlertConfiguration.AlertField,
                    AlertFieldKey = sourceAlertConfiguration.AlertFieldKey,
                    AlertValue = sourceAlertConfiguration.AlertValue,
                    ExtraProperties = sourceAlertConfiguration.ExtraProperties,
                    AlertConfigurationReceives = sourceAlertConfigurationReceiveItem == null ? new List<AlertConfigurationReceiveInput>() : new List<AlertConfigurationReceiveInput>
                    {
                        new AlertConfigurationReceiveInput
                        {
                            // These values are copied from the source receive rule without change.
                            IgnoreTag = sourceAlertConfigurationReceiveItem.IgnoreTag,
                            IgnoreExpression = sourceAlertConfigurationReceiveItem.IgnoreExpression,
                            IgnoreSeverityLevel = sourceAlertConfigurationReceiveItem.IgnoreSeverityLevel,
                            ExpressionType =sourceAlertConfigurationReceiveItem.ExpressionType,
                            IsEnabled =sourceAlertConfigurationReceiveItem.IsEnabled,
                            ExtData = sourceAlertConfigurationReceiveItem.ExtData,
                            AlarmReceiveWay = sourceAlertConfigurationReceiveItem.AlarmReceiveWay,
                            MessageTemplate =sourceAlertConfigurationReceiveItem.MessageTemplate,
                        }
                    }
                });
            }

            // Targets are submitted one at a time, so an exception here stops the loop. Groups
            // already submitted keep their changes.
            await _alertConfigurationAppService.ChangeGroupAndConfigurationsAsync(groupAndConfigurationsInput).ConfigureAwait(false);
        }
    }
}
