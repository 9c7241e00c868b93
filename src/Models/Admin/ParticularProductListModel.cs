using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Referral.ProductRewards.Models.Admin
{
    /// <summary>
    /// Represents the list model of particular product
    /// </summary>
    public partial record ParticularProductListModel : BasePagedListModel<ParticularProductModel>
    {
    }
}
