/*
 * Exposes sample endpoints that return a fixed value, plus a method that queues three
 * statistic-update background jobs for the current tenant. The attributes leave the service out of
 * ABP's automatic remote API and require an authenticated caller for every method. Its only state
 * is the injected background job manager, which StatisticAsync uses to enqueue the jobs one after
 * another.
 */
using Jalrinix.SopWork.WorkResults.JobArgs;
using Jalrinix.Utility.Date;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.BackgroundJobs;

namespace Jalrinix.SopWork.Samples
{
    [RemoteService(IsEnabled = false)]
    [Authorize]
    public class SampleAppService : SopWorkAppService, ISampleAppService
    {
        private readonly IBackgroundJobManager _backgroundJobManager;

        public SampleAppService(IBackgroundJobManager backgroundJobManager)
        {
            _backgroundJobManager = backgroundJobManager;
        }

        public Task<SampleDto> GetAsync()
        {
            return Task.FromResult(new SampleDto
            {
                Value = 42
            });
        }

        public Task<SampleDto> GetAuthorizedAsync()
        {
            return Task.FromResult(
                new SampleDto
                {
                    Value = 42
                });
        }

        /// <summary>
        /// 统计
        /// </summary>
        public async Task StatisticAsync(DateTime begin)
        {
            // All three jobs carry the current tenant's Id and the same value from begin.Begin().
            // Each enqueue is awaited before the next starts, so a failure stops the remaining
            // jobs from being queued.
            await _backgroundJobManager.EnqueueAsync(new WorkTaskResultUpdateStatisticArgs
            {
                TenantId = CurrentTenant.Id,
                StatisticTime = begin.Begin()
            }).ConfigureAwait(false);

            await _backgroundJobManager.EnqueueAsync(new WorkResultUpdateStatisticArgs
            {
                TenantId = CurrentTenant.Id,
                StatisticTime = begin.Begin()
            }).ConfigureAwait(false);

            await _backgroundJobManager.EnqueueAsync(new WorkTaskItemResultUpdateStatisticArgs
            {
                TenantId = CurrentTenant.Id,
                StatisticTime = begin.Begin()
            }).ConfigureAwait(false);
        }
    }
}
