/*
 * Shows, in an admin widget zone, the referrals of a product or customer. It turns the
 * additionalData that WidgetsController passes (a ProductModel or CustomerModel) into a
 * TabContentSearchModel with an entity group and id, has the model factory prepare it, and renders
 * AdminTabStripContent.cshtml from the plug-in's view folder.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ProductRewards.Factories.Admin;
using MelveVo.Plugin.Referral.ProductRewards.Models.Admin;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Web.Framework.Components;

namespace MelveVo.Plugin.Referral.ProductRewards.Components.Admin;

/// <summary>
/// Represents the view component that shows the referrals of a product or a customer on their admin pages
/// </summary>
[ViewComponent(Name = "ProductRewardsAdmin")]
public class ProductRewardsAdminViewComponent : NopViewComponent
{
    private readonly IProductRewardsModelFactory _productRewardsModelFactory;

    public ProductRewardsAdminViewComponent(IProductRewardsModelFactory productRewardsModelFactory)
    {
        _productRewardsModelFactory = productRewardsModelFactory;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        var searchModel = additionalData switch
        {
            ProductModel product => new TabContentSearchModel { EntityGroup = "Product", EntityId = product.Id },
            CustomerModel customer => new TabContentSearchModel { EntityGroup = "Customer", EntityId = customer.Id },
            _ => null
        };
        // WidgetsController passes null when the id matches no product or customer. Null, any
        // other data type, and an id of 0 all render empty content instead of the tab.
        if (searchModel == null || searchModel.EntityId == 0)
            return Content(string.Empty);

        searchModel = await _productRewardsModelFactory.PrepareTabContentSearchModelAsync(searchModel);
        // The result here is
        // "~/Plugins/MelveVo.Plugin.Referral.ProductRewards/Views/AdminTabStripContent.cshtml",
        // which the runtime compilation in Program.cs looks up under the host root.
        return View(Constants.ViewFolderPath + "AdminTabStripContent" + Constants.ViewExtensionChtml, searchModel);
    }
}
