/*
 * Runs as a nopCommerce schedule task; each run awaits the product rewards service's SyncAsync
 * once, with the service supplied through the constructor.
 */
using System;
using System.Threading.Tasks;
using Nop.Services.Logging;
using Nop.Services.ScheduleTasks;
using MelveVo.Plugin.Referral.ProductRewards.Services;

namespace MelveVo.Plugin.Referral.ProductRewards
{
    /// <summary>
    /// Represents a schedule task that synchronizes product rewards
    /// </summary>
    public class ProductRewardsEngineTask : IScheduleTask
    {
        private readonly IProductRewardsService _productRewardsService;

        public ProductRewardsEngineTask(IProductRewardsService productRewardsService)
        {
            _productRewardsService = productRewardsService;
        }

        public async Task ExecuteAsync()
        {
            // Exceptions from SyncAsync are not caught here, so they reach the task runner.
            await _productRewardsService.SyncAsync();
        }
    }
}
