namespace MelveVo.Plugin.Referral.ProductRewards
{
    public static class Constants
    {
        public const string ViewFolderPath = "~/Plugins/MelveVo.Plugin.Referral.ProductRewards/Views/";
        public const string ViewExtensionChtml = ".cshtml";
    }

    /// <summary>Resource keys of the licence notices</summary>
    public class DefaultValues
    {
        public static DefaultValues Instance { get; } = new DefaultValues();

        public string TrialEnded => "Dlg.Loyalty.isExpired";
        public string TrialPeriod => "Dlg.Loyalty.isNotRegistered";
    }

    public static class ReferralProductRewardsDefaults
    {
        /// <summary>Query string of the e-mailed link that names the product reward of the referral</summary>
        public const string QueryStringRewardReferrerProductId = "RFpr";

        /// <summary>Value of the cookie that marks the solicitation pop-up as shown</summary>
        public const string Checked = "checked";
    }
}
