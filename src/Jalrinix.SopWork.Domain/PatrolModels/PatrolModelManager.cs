/*
 * Generates the next patrol model code and sort number from the patrol models already stored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SopWork.PatrolModels;

public interface IPatrolModelManager : IDomainService
{
    /// <summary>
    /// 获取当日下一个模型编码（MODE-yyMMdd-NNNN）
    /// </summary>
    Task<string> GetMaxCode(string title);

    /// <summary>
    /// 获取下一个排序号
    /// </summary>
    Task<int?> GetMaxSort();
}

public class PatrolModelManager : DomainService, IPatrolModelManager
{
    private readonly IPatrolModelRepository _patrolModelRepository;

    public PatrolModelManager(IPatrolModelRepository patrolModelRepository)
    {
        _patrolModelRepository = patrolModelRepository;
    }

    public async Task<string> GetMaxCode(string title)
    {
        // Uses DateTime.Now, so the day in the code follows the server's local time zone.
        var code = $"{title}-{DateTime.Now:yyMMdd}";
        // The soft-delete filter is disabled so codes of deleted models still count and their
        // serials are not reused.
        using (LazyServiceProvider.LazyGetRequiredService<IDataFilter<ISoftDelete>>().Disable())
        {
            var codes = (await _patrolModelRepository.GetQueryableAsync())
                .Where(x => x.ModelCode.StartsWith(code)).Select(x => x.ModelCode).ToList();
            // Parses the text after the prefix and dash, treating unparsable or bare codes as 0.
            // With prefix P, codes P-0007 and P-0012 give 12 and the method returns P-0013.
            // PadLeft never truncates, so a serial past 9999 widens to five digits.
            var serial = codes.Select(x => x.Length > code.Length + 1 && int.TryParse(x[(code.Length + 1)..], out var n) ? n : 0).DefaultIfEmpty(0).Max();
            return $"{code}-{(serial + 1).ToString().PadLeft(4, '0')}";
        }
    }

    public async Task<int?> GetMaxSort()
    {
        var max = (await _patrolModelRepository.GetQueryableAsync()).Max(x => x.SortNum);
        // No models, or only null sort numbers, return 0; otherwise the result is max plus one, so
        // a max of 5 gives 6.
        return max == null ? 0 : max + 1;
    }
}
