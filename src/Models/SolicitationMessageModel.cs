using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Referral.ProductRewards.Models;

/// <summary>
/// Represents the Solicitation Message model
/// </summary>
public partial record SolicitationMessageModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the SolicitationMessage
    /// </summary>
    public string SolicitationMessage { get; set; }

    #endregion
}
