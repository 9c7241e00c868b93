/*
 * Holds the plugin's per-store configuration values, which nopCommerce's setting service loads by
 * store ID through the ISettings contract. MessageTokenProviderExtensions reads DiscountID from it
 * to choose the coupon code for referral emails.
 */
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Referral.ProductRewards
{
    public class ProductRewardsSettings : ISettings
    {
        public bool Enabled { get; set; }
        public int Points { get; set; }
        public bool FriendsRequiredPurchase { get; set; }
        public bool ReferringRequiredPurchase { get; set; }
        /// <summary>
        /// Zero means no discount is configured, so the referral email's Product.Discount token
        /// stays empty.
        /// </summary>
        public int DiscountID { get; set; }
        public bool EnablePopUpPageMessage { get; set; }
        public bool EnablePopUpPageMessageOnlyOnMainPage { get; set; }
        public string SolicitationMessagePopUp { get; set; }
        public string WidgetZones { get; set; }
        public string SolicitationMessage { get; set; }
        public string MessageForEmailAFriendPage { get; set; }
        public bool EnablePopUpPageMessageReferral { get; set; }
        public int TimeExpiredForCookiePopUpPage { get; set; }
        public bool EnableForParticularProducts { get; set; }
        public string MessageForPopUpPageForReferral { get; set; }
        public bool showDebugInfo { get; set; }
        public string SerialNumber { get; set; }
        public int Version { get; set; }
    }
}
