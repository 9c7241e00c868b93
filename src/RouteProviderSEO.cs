/*
 * Replaces the route named ProductEmailAFriend with one that keeps the same name but points to the
 * plugin's ProductRewards controller under a plugin path. If no route by that name is registered
 * yet, nothing is removed or added.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Localization;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Referral.ProductRewards
{
    public class RouteProviderSEO : IRouteProvider
    {
        /// <summary>
        /// Register SEO Friendly Names routes
        /// </summary>
        /// <param name="routeBuilder">Route builder</param>
        public void RegisterRoutes(IRouteBuilder routeBuilder)
        {
            IRouter sendProductEmailRoute = null;

            if (routeBuilder.Routes.Any())
                foreach (var r in routeBuilder.Routes)
                    if (r is Route rr && !string.IsNullOrWhiteSpace(rr.Name) && rr.Name.Equals("ProductEmailAFriend", StringComparison.InvariantCultureIgnoreCase))
                    {
                        sendProductEmailRoute = r;
                        // The loop stops at the first match, and removal waits until after the
                        // loop so the route collection is not changed while it is being
                        // enumerated.
                        break;
                    }

            if (sendProductEmailRoute != null)
            {
                routeBuilder.Routes.Remove(sendProductEmailRoute);
                // Removing the old route first keeps the name unique when it is mapped again here.
                routeBuilder.MapLocalizedRoute("ProductEmailAFriend", "productrewards/productemailafriend/{productId}", new { controller = "ProductRewards", action = "ProductEmailAFriend" });
            }
        }
        /// <summary>
        /// Gets a priority of route provider
        /// </summary>
        public int Priority => -100;
    }
}
