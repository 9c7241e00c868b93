using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Referral.ProductRewards.Models.Admin;

/// <summary>    
/// Represents the ProductReward list model
/// </summary>
public record ProductRewardListModel : BasePagedListModel<ProductRewardModel>
{
    #region Properties
    #endregion
}
