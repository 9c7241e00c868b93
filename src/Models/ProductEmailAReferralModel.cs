using Nop.Web.Models.Catalog;

namespace MelveVo.Plugin.Referral.ProductRewards.Models;

/// <summary>
/// Represents the product e-mail referral model
/// </summary>
public partial record ProductEmailAReferralModel : ProductEmailAFriendModel
{
    #region Properties

    /// <summary>
    /// Gets or sets Is the Corrent user is guest
    /// </summary>
    public bool IsGuest { get; set; }

    /// <summary>
    /// Gets or sets if the referrel enable for the product
    /// </summary>
    public bool EnableReferrar { get; set; }

    /// <summary>
    /// Gets or sets the description of the messages in case of exceptions
    /// </summary>
    public string ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the message in the top of the page
    /// </summary>
    public string MessageTopOfThePage { get; set; }

    #endregion
}
