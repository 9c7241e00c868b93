/*
 * Runs at application startup to upgrade the plugin's stored state once. It acts only when the
 * plugin is installed and its settings Version is below 200. It then updates the installation
 * script and deletes the scheduled task of the old task type. It also inserts a twelve-hour
 * VoidProductRewardItemService task if none exists, and saves Version 200 so later startups skip
 * the whole block.
 */
using MelveVo.Plugin.Referral.ProductRewards.Data;
using MelveVo.Plugin.Referral.ProductRewards.Logger;
using Nop.Core.Domain.Tasks;
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Services.Tasks;

namespace MelveVo.Plugin.Referral.ProductRewards
{
    public  class UpdateStartUpTask: IStartupTask
    {
        public void Execute()
        {
            //only installed
            var productRewardsPlugin = EngineContext.Current.Resolve<IPluginFinder>().GetPluginDescriptorBySystemName(PluginLog.SystemName, LoadPluginsMode.InstalledOnly);
            if (productRewardsPlugin == null || !productRewardsPlugin.Installed)
                return;

            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var productRewardsObjectContext = EngineContext.Current.Resolve<ProductRewardsObjectContext>();

            var productRewardsSettings = EngineContext.Current.Resolve<ProductRewardsSettings>();
            //do not inject settings via constructor because they are loaded for each request (performance hit)
            if (productRewardsSettings.Version < 200)
            {
                // Version is set before UpdateInstallationScript because that call is given the
                // new value as its argument.
                productRewardsSettings.Version = 200;

                //update installation script
                productRewardsObjectContext.UpdateInstallationScript(productRewardsSettings.Version);

                //delete old task
                var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();

                // The lookup uses the assembly-qualified type name as a string, so it must match
                // the Type stored with the old task.
                var task = scheduleTaskService.GetTaskByType("MelveVo.Plugin.Referral.ProductRewards.Tasks.ProductRewardsTaskService, MelveVo.Plugin.Referral.ProductRewards");
                if (task != null)
                    scheduleTaskService.DeleteTask(task);
                    
                //insert task
                //product rewards
                task = scheduleTaskService.GetTaskByType("MelveVo.Plugin.Referral.ProductRewards.Tasks.VoidProductRewardItemService, MelveVo.Plugin.Referral.ProductRewards");
                // Checking first avoids inserting a second task of this type when one is already
                // scheduled.
                if (task == null)
                {
                    task = new ScheduleTask
                    {
                        Name = "Void product reward items",
                        Seconds = 43200, //12 hours
                        Type = "MelveVo.Plugin.Referral.ProductRewards.Tasks.VoidProductRewardItemService, MelveVo.Plugin.Referral.ProductRewards",
                        Enabled = true,
                        StopOnError = false,
                    };
                    scheduleTaskService.InsertTask(task);
                }

                // Saving comes last, so Version 200 is persisted only after every step above
                // completes without throwing; otherwise the upgrade runs again on the next
                // startup.
                settingService.SaveSetting(productRewardsSettings);
            }
        }

        public int Order => 100;
    }
}
