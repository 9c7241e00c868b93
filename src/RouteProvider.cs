/*
 * Adds the plugin's two public storefront endpoints, both served by the ProductRewards controller.
 * Each URL starts with the language route pattern, so localized SEO URLs carry the language
 * segment.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Referral.ProductRewards
{
    public class RouteProvider : BaseRouteProvider, IRouteProvider
    {
        #region Methods

        /// <summary>
        /// Register routes
        /// </summary>
        /// <param name="endpointRouteBuilder">Route builder</param>
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            var lang = GetLanguageRoutePattern();
            // The slash joins the language segment to the rest of the path, so each pattern reads
            // like "{lang}/productrewards/myproductreferrals".
            lang += "/";

            // Has no route parameters and goes straight to the MyProductReferrals action.
            endpointRouteBuilder.MapControllerRoute(name: "MyProductReferrals",
              lang + "productrewards/myproductreferrals",
              new { controller = "ProductRewards", action = "MyProductReferrals" });

            // The min(0) constraint accepts only integer product IDs of zero or more, so
            // "productemailafriend/-1" or a non-numeric segment does not match this route.
            endpointRouteBuilder.MapControllerRoute(name: "ProductEmailAFriend",
                 lang + "productemailafriend/{productId:min(0)}",
                new { controller = "ProductRewards", action = "ProductEmailAFriend" });

        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a priority of route provider
        /// </summary>
        public int Priority => 100;

        #endregion
    }
}
