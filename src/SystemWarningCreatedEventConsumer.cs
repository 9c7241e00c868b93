/*
 * Adds a plugin status line to the admin system warnings page each time nopCommerce raises
 * SystemWarningCreatedEvent. It checks an expiry flag first and a registration flag second, and
 * builds the message from the matching localized resource. When neither flag applies, no warning
 * is added.
 */
using System;
using System.Threading.Tasks;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Models.Common;
using MelveVo.Plugin.Referral.ProductRewards.Logger;

namespace MelveVo.Plugin.Referral.ProductRewards
{
    /// <summary>
    /// Represents System warnings creation event consumer
    /// </summary>
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        #region Fields

        private readonly ILocalizationService _localizationService;

        #endregion

        #region Ctor

        public SystemWarningCreatedEventConsumer(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        #endregion

        /// <summary>
        /// Handle SystemWarningCreatedEvent event
        /// </summary>
        /// <param name="eventMessage">Event</param>
        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            var msg = "";
            // Expiry is tested before registration, so an expired plugin reports only the expiry
            // message even if it is also unregistered.
            var checkType = new TestDataPlugin();
            if (checkType.IsExpired)
            {
                msg = await _localizationService.GetResourceAsync("MelveVo.Plugin.Referral.ProductRewards.PluginIsExpired");
            }
            else if (!checkType.IsRegisted)
            {
                msg = await _localizationService.GetResourceAsync("MelveVo.Plugin.Referral.ProductRewards.PluginIsNotRegisted");
            }
            
            // An empty message means the plugin is neither expired nor unregistered, so the
            // warnings list is left unchanged.
            if (String.IsNullOrEmpty(msg))
                return;

            // The text starts with the plugin's log system name, and DontEncode lets any HTML in
            // the localized resource render as markup rather than as escaped text.
            eventMessage.SystemWarnings.Add(new SystemWarningModel
            {
                Level = SystemWarningLevel.CopyrightRemovalKey,
                Text = PluginLog.SystemName + " " + msg,
                DontEncode = true
            });
        }
    }
}
