/*
 * Adds a rewards link to the admin product and customer edit pages when their tab strip is
 * rendered. HandleEvent keeps only those two tab strips and checks that the plugin is installed.
 * It then reads the edited entity's Id from the view model and builds a URL to the plugin's
 * rewards page. The link goes into the event's BlocksToRender as an inline jQuery script that
 * appends it both to the tab strip element and to the top nav tabs.
 */
using MelveVo.Plugin.Referral.ProductRewards;
using MelveVo.Plugin.Referral.ProductRewards.Logger;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Text;
using System.Web;
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Events;
using Nop.Web.Framework.Events;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Customers;

namespace MelveVo.Plugin.Referral.ProductRewards
{
    public class AdminTabStripCreatedEventConsumer : IConsumer<AdminTabStripCreated>
    {
        /// <summary>
        /// Handle admin tabstrip created event
        /// </summary>
        /// <param name="eventMessage">Admin tabstrip created event</param>
        public void HandleEvent(AdminTabStripCreated eventMessage)
        {
            if (eventMessage?.Helper == null)
                return;

            if (string.IsNullOrWhiteSpace(eventMessage.TabStripName))
                return;

            // Only these two exact, case-sensitive tab strip names get a rewards link; every other
            // admin tab strip is left untouched.
            if (!eventMessage.TabStripName.Equals("product-edit") && !eventMessage.TabStripName.Equals("customer-edit"))
                return;

            // The plugin descriptor is looked up at call time, so while the plugin is not
            // installed nothing is added to any page.
            var pluginDescriptor = EngineContext.Current.Resolve<IPluginFinder>().GetPluginDescriptorBySystemName(PluginLog.SystemName, LoadPluginsMode.InstalledOnly);
            if (pluginDescriptor == null || !pluginDescriptor.Installed)
                return;

            var entityName = "";
            var entityId = 0;

            if (eventMessage.TabStripName.Equals("product-edit"))
            {
                var productModel = eventMessage.Helper.ViewData.Model as ProductModel;
                if (productModel != null)
                {
                    entityName = "product";
                    entityId = productModel.Id;
                }
            }

            if (eventMessage.TabStripName.Equals("customer-edit"))
            {
                var customerModel = eventMessage.Helper.ViewData.Model as CustomerModel;
                if (customerModel != null)
                {
                    entityName = "customer";
                    entityId = customerModel.Id;
                }
            }

            var hashTabName = eventMessage.TabStripName.Replace("-", "_");
            // Zero here means the view model was not the expected type or its Id is 0, and in
            // either case no link is built.
            if (entityId == 0)
                return;

            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            // Encoding escapes quotes in the localized title, so it cannot break the single-quoted
            // JavaScript strings written below.
            var resourceText = HttpUtility.JavaScriptStringEncode(localizationService.GetResource("Plugins.MelveVo.ProductRewards.Title"));

            // For product 15 this gives /Admin/ProductRewards/RelatedForproduct/?productId=15, and
            // the hash below becomes #product_edit-rewards.
            var url = $"/Admin/ProductRewards/RelatedFor{entityName}/?{entityName}Id={entityId}";

            var hash = $"#{hashTabName}-rewards";

            var urlHash = $"{url}{hash}";
            var href = $"<a href=\"{urlHash}\">{resourceText}</a>";
            var linkHref = $"<a class=\"nav-item nav-link\" href=\"{url}\">{resourceText}</a>";


            var sb = new StringBuilder();
            sb.AppendLine("<script type='text/javascript'>");
            sb.AppendLine($"$(\"#{eventMessage.TabStripName}\").append('{href}');");
            sb.AppendLine($"$(\".nav.nav-tabs.top\").append('{linkHref}');");
            sb.AppendLine("</script>");
            eventMessage.BlocksToRender.Add(new HtmlString(sb.ToString()));
        }
    }
}
