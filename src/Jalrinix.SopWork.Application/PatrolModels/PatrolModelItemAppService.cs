/*
 * Manages the check items of patrol models through ABP's CRUD service. Creating an item assigns a
 * new ItemId, a date-based ItemCode and, when none is given, the model's next sort number, then
 * also inserts a PatrolItem built from the saved item. Reads return warnings ordered by SortNum,
 * and list queries narrow results by optional exact-match fields and a keyword. A batch operation
 * moves one item beside another and renumbers the SortNum of every item in that model.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalrinix.SopWork.EntityExtensions;
using Jalrinix.SopWork.PatrolItems;
using Jalrinix.SopWork.PatrolModels.Dtos;
using Jalrinix.SopWork.Works.Dtos;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.PatrolModels;

/// <summary>
/// 服务项目明细
/// </summary>
[RemoteService(IsEnabled = false)]
[Authorize]
public class PatrolModelItemAppService :
    CrudAppService<
        PatrolModelItem,
        PatrolModelItemDto,
        Guid,
        GetPatrolModelItemDto,
        CreateUpdatePatrolModelItemDto,
        CreateUpdatePatrolModelItemDto>,
    IPatrolModelItemAppService
{
    private readonly IPatrolModelRepository _patrolModelRepository;
    private readonly IPatrolModelItemRepository _patrolModelItemRepository;
    private readonly IPatrolItemRepository _patrolItemRepository;

    /// <summary>
    /// The base class receives the item repository, so Repository and ReadOnlyRepository below both
    /// work on PatrolModelItem.
    /// </summary>
    public PatrolModelItemAppService(IPatrolModelRepository patrolModelRepository,
        IPatrolModelItemRepository patrolModelItemRepository, IPatrolItemRepository patrolItemRepository) :
        base(patrolModelItemRepository)
    {
        _patrolModelRepository = patrolModelRepository;
        _patrolModelItemRepository = patrolModelItemRepository;
        _patrolItemRepository = patrolItemRepository;
    }

    public override async Task<PatrolModelItemDto> CreateAsync(CreateUpdatePatrolModelItemDto input)
    {
        await CheckCreatePolicyAsync();
        var entity = await MapToEntityAsync(input);
        TryToSetTenantId(entity);
        // autoSave flushes this insert at once, while the PatrolItem insert below is left to the
        // unit of work.
        await Repository.InsertAsync(entity, autoSave: true);
        //同步基础项到基础项表
        var item = new PatrolItem(entity.ItemId);
        // The copy is constructed with the saved entity's ItemId and then takes its remaining
        // values from that entity through Update.
        item.Update(entity);
        await _patrolItemRepository.InsertAsync(item);
        return await MapToGetOutputDtoAsync(entity);
    }

    #region 自定义

    /// <summary>
    /// Only CreateAsync calls this overload. UpdateAsync uses the two-argument base mapping, so
    /// ItemId and ItemCode are not regenerated on update.
    /// </summary>
    protected override async Task<PatrolModelItem> MapToEntityAsync(
        CreateUpdatePatrolModelItemDto input)
    {
        var item = await base.MapToEntityAsync(input);
        item.ItemId = GuidGenerator.Create();
        // The sequence is counted over all PatrolItem rows for the day, not per model.
        item.ItemCode = await GetMaxCode();
        // A SortNum supplied by the caller is kept; only null is replaced.
        item.SortNum ??= await GetMaxSort(item.PatrolModelId);

        return item;
    }

    public override async Task<PatrolModelItemDto> UpdateAsync(
        Guid id,
        CreateUpdatePatrolModelItemDto input)
    {
        await CheckUpdatePolicyAsync();
        var entity = await GetEntityByIdAsync(id);
        await MapToEntityAsync(input, entity);
        await Repository.UpdateAsync(entity, autoSave: true);
        return await MapToGetOutputDtoAsync(entity);
    }

    public override async Task DeleteAsync(Guid id)
    {
        await base.DeleteAsync(id);
    }

    public override async Task<PatrolModelItemDto> GetAsync(Guid id)
    {
        var dto = await base.GetAsync(id);
        // A null or empty warning list is returned unchanged.
        if (dto.Warns is { Count: > 0 })
            dto.Warns = dto.Warns.OrderBy(x => x.SortNum).ToList();
        return dto;
    }

    protected override async Task<IQueryable<PatrolModelItem>> CreateFilteredQueryAsync(
        GetPatrolModelItemDto input)
    {
        // Each filter applies only when its input is set. Text fields match by equality, and
        // KeyWords matches a substring of the code, name, key or description.
        return (await ReadOnlyRepository.WithDetailsAsync())
            .WhereIf(!input.ItemCode.IsNullOrEmpty(),
                x => x.ItemCode == input.ItemCode) //指定质量检查项
            .WhereIf(!input.ItemName.IsNullOrEmpty(),
                x => x.ItemName == input.ItemName) //指定质量检查项
            .WhereIf(!input.ItemKey.IsNullOrEmpty(),
                x => x.ItemKey == input.ItemKey) //指定质量检查项
            .WhereIf(input.PatrolModelId.HasValue,
                x => x.PatrolModelId == input.PatrolModelId) //指定检查模型
            .WhereIf(input.ProfessionalId.HasValue,
                x => x.ProfessionalId == input.ProfessionalId) //专业分类
            .WhereIf(input.DataType.HasValue,
                x => x.DataType == input.DataType) //数值类型
            .WhereIf(!input.KeyWords.IsNullOrWhiteSpace(),
                x => x.ItemCode.Contains(input.KeyWords) ||
                     x.ItemName.Contains(input.KeyWords) ||
                     x.ItemKey.Contains(input.KeyWords) ||
                     x.Description.Contains(input.KeyWords));
    }

    /// <summary>
    /// 根据标题获得下个编码（111-111-3）
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    private async Task<string> GetMaxCode(Guid id)
    {
        // Counts the model's items whose code starts with ModelCode. For example, ModelCode "A1"
        // with two such items gives "A1-003". An empty ModelCode yields null.
        var model = await _patrolModelRepository.GetAsync(id);
        var code = model.ModelCode;
        if (code.IsNullOrEmpty()) return null;

        var count = 0;
        if (model.Items.Count > 0)
            count = model.Items.Count(x => x.ItemCode.StartsWith(code));

        return $"{code}-{(count + 1).ToString().PadLeft(3, '0')}";
    }

    /// <summary>
    /// 根据标题获得下个编码（ITEM-240630-0001）
    /// </summary>
    /// <param name="title"></param>
    private async Task<string> GetMaxCode(string title = "ITEM")
    {
        // DateTime.Now uses server local time, so the numbering restarts each local day.
        var code = $"{title}-{DateTime.Now:yyMMdd}";
        // Soft-deleted items are counted too, so their numbers are not handed out again. The
        // filter comes back when the scope is disposed at the end of the method.
        using var softDeleteFilter = LazyServiceProvider.LazyGetRequiredService<Volo.Abp.Data.IDataFilter<ISoftDelete>>().Disable();
        var queryable = await _patrolItemRepository.GetQueryableAsync();
        var count = await AsyncExecuter
            .CountAsync(queryable.Where(
                    s =>
                        s.ItemCode.StartsWith(code))
                , default);
        // For example, five matching rows give the suffix 0006. PadLeft never truncates, so past
        // 9999 the suffix grows longer.
        return $"{code}-{(count + 1).ToString().PadLeft(4, '0')}";
    }

    private async Task<int?> GetMaxSort(Guid id)
    {
        // Max is null when the model has no items, which gives 0; a maximum of 4 gives 5.
        var maxSortNum = (await Repository.GetQueryableAsync())
            .Where(s => s.PatrolModelId == id)
            .Max(s => s.SortNum);
        return maxSortNum == null ? 0 : maxSortNum + 1;
    }

    /// <summary>
    /// 批量排序
    /// </summary>
    /// <param name="id"></param>
    /// <param name="dto"></param>
    /// <returns></returns>
    public async Task UpdateBatchSortAsync(Guid id, UpdateBatchSortDto dto)
    {
        //根据ID获取两个实体对象
        var target = await Repository.GetAsync(dto.TargetId);
        // GetAsync throws when either id does not exist, so nothing is reordered in that case.
        var source = await Repository.GetAsync(dto.SourceId);
        //根据ID获取所有数据，并集中排序
        var list = (await Repository.GetQueryableAsync())
            .Where(x => x.PatrolModelId == id)
            .OrderBy(x => x.SortNum)
            .ToList();
        //根据相对位置插入或者追加数据
        if (dto.Position != 0)
        {
            // For example, with order A,B,C,D, source D, target B and a positive Position:
            // removing D leaves A,B,C, the index is 1+1, and the result is A,B,D,C. A negative
            // Position inserts before the target instead.
            list.RemoveAll(x => x.Id == dto.SourceId);
            var index = list.IndexOf(target) + (dto.Position > 0 ? 1 : 0);
            list.Insert(index, source);
        }

        // This runs even when Position is 0, which only renumbers the current order from 0 and
        // removes gaps and ties.
        for (var i = 0; i < list.Count; i++)
            list[i].SortNum = i;
        await Repository.UpdateManyAsync(list);
    }

    #endregion
}
