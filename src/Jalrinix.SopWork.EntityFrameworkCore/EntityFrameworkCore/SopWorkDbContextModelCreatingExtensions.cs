/*
 * Registers with EF Core every concrete, non-generic entity class in the domain assembly, each
 * mapped to a table named after its class, then adds per-entity mappings: an owned property stored
 * as JSON and a list converted to a JSON string.
 */
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SopWork.EntityFrameworkCore;

public static class SopWorkDbContextModelCreatingExtensions
{
    public static void ConfigureSopWork(this ModelBuilder builder)
    {
        // The filter uses IEntity, so any new entity class in that assembly gets a table with no
        // further registration.
        foreach (var type in typeof(SopWorkDomainModule).Assembly.GetTypes()
                     .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(IEntity).IsAssignableFrom(t)))
        {
            builder.Entity(type).ToTable(type.Name);
        }

        // Per-entity configuration
        builder.Entity<Jalrinix.SopWork.WorkResults.WorkTaskResult>().OwnsOne(x => x.ExtendProperty, b => b.ToJson());
        // A null column reads back as an empty list. The comparer compares serialized JSON and
        // snapshots through a JSON round trip, so in-place edits to the list are detected as
        // changes.
        builder.Entity<Jalrinix.SopWork.Works.WorkItem>().Property(x => x.AlertConfigurations).HasConversion(
            v => System.Text.Json.JsonSerializer.Serialize(v, (System.Text.Json.JsonSerializerOptions?)null),
            v => System.Text.Json.JsonSerializer.Deserialize<List<Jalrinix.AlertConfig.Configurations.Dtos.AlertConfigurationDataDto>>(v, (System.Text.Json.JsonSerializerOptions?)null) ?? new(),
            new Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<List<Jalrinix.AlertConfig.Configurations.Dtos.AlertConfigurationDataDto>>(
                (a, b) => System.Text.Json.JsonSerializer.Serialize(a, (System.Text.Json.JsonSerializerOptions?)null) == System.Text.Json.JsonSerializer.Serialize(b, (System.Text.Json.JsonSerializerOptions?)null),
                v => v.Count, v => System.Text.Json.JsonSerializer.Deserialize<List<Jalrinix.AlertConfig.Configurations.Dtos.AlertConfigurationDataDto>>(System.Text.Json.JsonSerializer.Serialize(v, (System.Text.Json.JsonSerializerOptions?)null), (System.Text.Json.JsonSerializerOptions?)null)!));
    }
}
