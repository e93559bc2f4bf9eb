/*
 * Sample service that returns SampleDto with a single int Value, plus a statistic call that takes
 * a begin time.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;

namespace Jalrinix.SopWork.Samples;

public interface ISampleAppService : IApplicationService
{
    Task<SampleDto> GetAsync();
    Task<SampleDto> GetAuthorizedAsync();
    Task StatisticAsync(DateTime begin);
}

public class SampleDto
{
    public int Value { get; set; }
}
