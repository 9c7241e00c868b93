using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Referral.ProductRewards.Models.Admin;

/// <summary>
/// Represents the particular product model
/// </summary>
public partial record ParticularProductModel : BaseNopEntityModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the product id
    /// </summary>
    public int ProductId { get; set; }

    /// <summary>
    /// Gets or sets the product name
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Fields.ProductName")]
    public string ProductName { get; set; }

    /// <summary>
    /// The store identifier
    /// </summary>
    public int StoreId { get; set; }

    /// <summary>
    /// Gets or sets the store name
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Fields.Store")]
    public string StoreName { get; set; }

    #endregion
}
