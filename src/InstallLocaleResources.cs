/*
 * Holds the plug-in's English locale resources and writes them through the localization service
 * resolved from EngineContext.Current. InstallAsync adds or updates every key, UpdateAsync adds
 * only keys that are still missing, and UnInstallAsync deletes resources by name prefix.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Referral.ProductRewards
{
    /// <summary>The plug-in's locale resources: an English text for each key that its files name</summary>
    public static class InstallLocaleResources
    {
        /// <summary>
        /// This prefix is joined with the key's tail. Worked example: Admin + "Fields.Points" gives
        /// "Admin.MelveVo.Plugin.Referral.ProductRewards.Fields.Points".
        /// </summary>
        private const string Admin = "Admin.MelveVo.Plugin.Referral.ProductRewards.";
        /// <summary>
        /// This is the enum's full type name plus a dot, so Status + "Paid" gives the key for
        /// ProductRewardStatus.Paid.
        /// </summary>
        private const string Status = "Enums.MelveVo.Plugin.Referral.ProductRewards.Domain.ProductRewardStatus.";

        /// <summary>
        /// Each read builds a new dictionary, so callers cannot change the shared texts. The
        /// initializer uses the indexer, so a repeated key would keep the later text instead of
        /// throwing. The keys use several prefixes ("Admin.", "Common.", "Products.", "Dlg.",
        /// "Enums." and others), so deleting by one prefix reaches only the keys that start with
        /// it.
        /// </summary>
        private static Dictionary<string, string> Resources => new()
        {
            ["Admin.Configuration.Success"] = "The settings have been saved.",
            [Admin + "Fields.CreatedOn"] = "Created on",
            [Admin + "Fields.Customer"] = "Referrer",
            [Admin + "Fields.Order"] = "Order",
            [Admin + "Fields.Points"] = "Points",
            [Admin + "Fields.ProductName"] = "Product",
            [Admin + "Fields.ProductRewardStatus"] = "Status",
            [Admin + "Fields.ReferralEmail"] = "Referral e-mail",
            [Admin + "Fields.Store"] = "Store",
            [Admin + "List.SearchEndDate"] = "End date",
            [Admin + "List.SearchProduct"] = "Product ID",
            [Admin + "List.SearchReferralEmail"] = "Referral e-mail",
            [Admin + "List.SearchReferrerEmail"] = "Referrer e-mail",
            [Admin + "List.SearchStartDate"] = "Start date",
            [Admin + "List.SearchStatus"] = "Status",
            [Admin + "List.SearchStore"] = "Store",
            [Admin + "Settings.DiscountID"] = "Discount sent with the points",
            [Admin + "Settings.EnableForParticularProducts"] = "Only for particular products",
            [Admin + "Settings.EnablePopUpPageMessage"] = "Show the solicitation pop-up",
            [Admin + "Settings.EnablePopUpPageMessageOnlyOnMainPage"] = "Pop-up only on the home page",
            [Admin + "Settings.EnablePopUpPageMessageReferral"] = "Show the referral pop-up",
            [Admin + "Settings.Enabled"] = "Enabled",
            [Admin + "Settings.FriendsRequiredPurchase"] = "Friends must buy the referred product",
            [Admin + "Settings.MessageForEmailAFriendPage"] = "Message on the e-mail a friend page",
            [Admin + "Settings.MessageForPopUpPageForReferral"] = "Referral pop-up message",
            [Admin + "Settings.Points"] = "Points per referral",
            [Admin + "Settings.ReferringRequiredPurchase"] = "Referrer must have bought the product",
            [Admin + "Settings.SerialNumber"] = "Serial number",
            [Admin + "Settings.SolicitationMessage"] = "Solicitation message",
            [Admin + "Settings.SolicitationMessagePopUp"] = "Solicitation pop-up message",
            [Admin + "Settings.StoreUrl"] = "Store URL",
            [Admin + "Settings.TimeExpiredForCookiePopUpPage"] = "Days before the pop-up shows again",
            [Admin + "Settings.WidgetZones"] = "Widget zones",
            [Admin + "Settings.showDebugInfo"] = "Write the debug log",
            ["Admin.Plugin.Referral.ProductRewards.ActivityLog.DeleteParticularProduct"] = "Deleted a particular product (ID = {0})",
            ["Admin.Plugin.Referral.ProductRewards.ActivityLog.DeleteProductReward"] = "Deleted a referral (ID = {0})",
            ["Common.WrongCaptchaMessage"] = "The reCAPTCHA response is invalid or malformed. Please try again.",
            ["Common.WrongEmail"] = "Wrong e-mail",
            ["Dlg.Loyalty.isExpired"] = "The licence of the plug-in has expired.",
            ["Dlg.Loyalty.isNotRegistered"] = "The plug-in is not registered.",
            ["MelveVo.Plugin.Referral.ProductRewards.PluginIsExpired"] = "is expired.",
            ["MelveVo.Plugin.Referral.ProductRewards.PluginIsNotRegisted"] = "is not registered.",
            ["MelveVo.Plugin.Referral.ProductRewards.Products.EmailAFriend.FriendEmail.Required"] = "Enter the e-mail of a friend.",
            ["MelveVo.Plugin.Referral.ProductRewards.Products.EmailAFriend.YourEmailAddress.Required"] = "Enter your e-mail.",
            ["Plugin.MelveVo.Referral.ProductRewards.Order.CancelledRewardPoints.Message"] = "Points of referral {0} taken back",
            ["Plugin.MelveVo.Referral.ProductRewards.Order.RewardPoints.Message"] = "Points earned by referral {0}",
            ["Plugins.MelveVo.ProductRewards.Discarded"] = "Discarded",
            ["Plugins.MelveVo.ProductRewards.Product.Fields.Order"] = "Order #",
            ["Plugins.MelveVo.ProductRewards.SearchStatus"] = "All",
            ["ProductRewards.Access.Confirm.NotLogined"] = "Your e-mails have been sent. Register with the same e-mail to earn your points.",
            ["ProductRewards.Access.Warning.NotLogined"] = "You earn the points only for products that you have bought.",
            ["Products.EmailAFriend.FriendDoesNotExists"] = "Enter at least one valid e-mail of a friend.",
            ["Products.EmailAFriend.FriendsCannotBeNull"] = "You cannot refer yourself.",
            ["Products.EmailAFriend.OnlyRegisteredUsers"] = "Only registered customers can use the e-mail a friend feature",
            ["Products.EmailAFriend.SomeEmailsDoNotExists"] = "These e-mails are not valid: {0}",
            ["Products.EmailAFriend.SuccessfullySent"] = "Your message has been sent to {0}.",
            [Status + "Sent"] = "Sent",
            [Status + "Paid"] = "Paid",
            [Status + "Calculated"] = "Calculated",
            [Status + "Cancelled"] = "Cancelled"
        };

        /// <summary>
        /// The service is resolved on each access, so EngineContext.Create must have run first.
        /// Inside a request it comes from that request's services; otherwise it comes from the
        /// engine's root scope.
        /// </summary>
        private static ILocalizationService LocalizationService => EngineContext.Current.Resolve<ILocalizationService>();

        /// <summary>
        /// Every key is written, so a text already stored under one of these keys is replaced by
        /// the English default.
        /// </summary>
        public static Task InstallAsync() => LocalizationService.AddOrUpdateLocaleResourceAsync(Resources);

        /// <summary>Adds the resources that are missing</summary>
        public static async Task UpdateAsync()
        {
            // The service is resolved once so that the loop does not go through the engine for
            // every key.
            var localizationService = LocalizationService;
            var missing = new Dictionary<string, string>();
            foreach (var (key, value) in Resources)
                if (await localizationService.GetResourceAsync(key) == key)
                    missing[key] = value;
            // The write is skipped when nothing is missing, so a call on a complete install stores
            // nothing.
            if (missing.Count > 0)
                await localizationService.AddOrUpdateLocaleResourceAsync(missing);
        }

        /// <summary>
        /// Only names starting with resourceNamePrefix are removed. Passing Admin's value, for
        /// example, leaves the "Products." and "Enums." keys in place.
        /// </summary>
        public static Task UnInstallAsync(string resourceNamePrefix) => LocalizationService.DeleteLocaleResourcesAsync(resourceNamePrefix);
    }
}
