namespace MelveVo.Plugin.Referral.ProductRewards.Domain
{
    /// <summary>Status of a referral; 0 stands for "all" in the admin search</summary>
    public enum ProductRewardStatus
    {
        Sent = 10,
        Paid = 20,
        Calculated = 30,
        Cancelled = 40
    }
}
