/*
 * Serves the admin pages and grid data for product rewards and for a list of particular products.
 * GET actions render Razor views from the plugin's view folder, and POST list actions return JSON
 * for data tables, built by the plugin's model factory or the admin category factory. Each action
 * checks a permission first: product-reward actions need ManageCustomers, while particular-product
 * and popup actions need ManageProducts. Deletes load the entity, remove it and write an activity
 * log entry. Saving the popup adds a particular product for each selected product that has none
 * yet.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using MelveVo.Plugin.Referral.ProductRewards.Factories.Admin;
using MelveVo.Plugin.Referral.ProductRewards.Logger;
using MelveVo.Plugin.Referral.ProductRewards.Models.Admin;
using MelveVo.Plugin.Referral.ProductRewards.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc;

namespace MelveVo.Plugin.Referral.ProductRewards.Controllers.Admin;
public class ProductRewardsAdminController : BaseAdminController
{
    /// <summary>
    /// Borrowed from the admin area so the product picker popup can reuse the category add-product
    /// search and list models.
    /// </summary>
    private readonly ICategoryModelFactory _categoryModelFactory;
    private readonly IProductRewardsModelFactory _productRewardsModelFactory;
    private readonly ProductRewardsSettings _pluginSettings;
    private readonly IProductRewardsService _productRewardsService;
    private readonly IPermissionService _permissionService;
    private readonly IProductService _productService;
    private readonly ICustomerActivityService _customerActivityService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    /// <summary>
    /// Created fresh for each controller instance in the constructor and read only by
    /// CheckIfPluginExpired.
    /// </summary>
    private TestDataPlugin TestDataPlugin { get; set; }
    /// <summary>
    /// Read from settings once, so it holds for the lifetime of this controller instance.
    /// </summary>
    private bool showDebugInfo;
    private readonly ZENDATRALogger _logger;

    public ProductRewardsAdminController
        (
            ICategoryModelFactory categoryModelFactory,
            IProductRewardsModelFactory productRewardsModelFactory,
            ProductRewardsSettings pluginSettings,
            IProductRewardsService productRewardsService,
            IProductService productService,
            IPermissionService permissionService,
            ICustomerActivityService customerActivityService,
            ILocalizationService localizationService,
            INotificationService notificationService
        )
    {
        _categoryModelFactory = categoryModelFactory;
        _productRewardsModelFactory = productRewardsModelFactory;
        _pluginSettings = pluginSettings;
        _productRewardsService = productRewardsService;
        _productService = productService;
        _permissionService = permissionService;
        _customerActivityService = customerActivityService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        TestDataPlugin = new TestDataPlugin();
        // This must be set before the logger is created on the next line, because the logger
        // receives the flag as a constructor argument.
        showDebugInfo = _pluginSettings.showDebugInfo;
        _logger = new ZENDATRALogger(showDebugInfo);
    }
    /// <summary>
    /// Sends the message only when debug info is on; otherwise it completes without doing anything.
    /// </summary>
    private async Task LogMessageAsync(string message)
    {
        if (showDebugInfo)
        {
            await _logger.LogMessageAsync(message);
        }
    }
    /// <summary>
    /// The three parts are joined with nothing inserted between them, so GetViewName("List") yields
    /// Constants.ViewFolderPath + "List" + Constants.ViewExtensionChtml.
    /// </summary>
    protected string GetViewName(string viewname) => Constants.ViewFolderPath + viewname + Constants.ViewExtensionChtml;
    /// <summary>
    /// Messages are encoded unless the caller passes false.
    /// </summary>
    private void ErrorNotification(string message, bool encode = true) => _notificationService.ErrorNotification(message, encode);
    private void SuccessNotification(string message, bool encode = true) => _notificationService.SuccessNotification(message, encode);
    /// <summary>
    /// Queues at most one error notification and never blocks the page. The expired message takes
    /// precedence, and the unregistered message appears only when the plugin is not expired.
    /// </summary>
    private async Task CheckIfPluginExpired()
    {
        if (TestDataPlugin.IsExpired)
        {
            ErrorNotification(await _localizationService.GetResourceAsync(DefaultValues.Instance.TrialEnded));
        }
        else if (!TestDataPlugin.IsRegisted)
        {
            ErrorNotification(await _localizationService.GetResourceAsync(DefaultValues.Instance.TrialPeriod));
        }
    }
    #region Methods
    public async Task<IActionResult> List()
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
            return AccessDeniedView();
        ProductRewardSearchModel productRewardSearchModel = new();
        productRewardSearchModel = await _productRewardsModelFactory.PrepareProductRewardSearchModelAsync(productRewardSearchModel);
        // The check runs before the view is returned, so any queued notification shows on this
        // page.
        await CheckIfPluginExpired();
        return View(GetViewName("List"), productRewardSearchModel);
    }
    [HttpPost]
    public async Task<IActionResult> List(ProductRewardSearchModel searchModel)
    {
        // Grid callers receive the data-table denial JSON instead of a view, so the table can
        // handle the refusal itself.
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
            return await AccessDeniedDataTablesJson();
        ProductRewardListModel model = await _productRewardsModelFactory.PrepareProductRewardListModelAsync(searchModel);
        return Json(model);
    }
    [HttpPost]
    public async Task<IActionResult> Delete(int id)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
            return await AccessDeniedDataTablesJson();
        ProductReward productReward = await _productRewardsService.GetProductRewardByIdAsync(id);
        // An unknown id returns the same empty JSON as a successful delete, so the grid cannot
        // tell the two apart.
        if (productReward is null)
            return new NullJsonResult();
        await _productRewardsService.DeleteProductRewardAsync(productReward);
        // The log entry is written after the delete and reads Id from the entity already loaded in
        // memory. It also records the deleted entity alongside the formatted message.
        await _customerActivityService.InsertActivityAsync("Admin.Plugin.Referral.ProductRewards.DeleteProductReward",
            string.Format(await _localizationService.GetResourceAsync("Admin.Plugin.Referral.ProductRewards.ActivityLog.DeleteProductReward"), productReward.Id),
            productReward);
        return new NullJsonResult();
    }
    public async Task<IActionResult> ParticularProductList()
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProducts))
            return AccessDeniedView();
        ParticularProductSearchModel particularProductSearchModel = new();
        particularProductSearchModel = await _productRewardsModelFactory.PrepareParticularProductSearchModelAsync(particularProductSearchModel);
        return View(GetViewName("ParticularProductList"), particularProductSearchModel);
    }

    [HttpPost]
    public async Task<IActionResult> ParticularProductList(ParticularProductSearchModel searchModel)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProducts))
            return await AccessDeniedDataTablesJson();
        ParticularProductListModel model = await _productRewardsModelFactory.PrepareParticularProductListModelAsync(searchModel);
        return Json(model);
    }

    [HttpPost]
    public async Task<IActionResult> ParticularProductDelete(int id)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProducts))
            return await AccessDeniedDataTablesJson();
        // Follows the same pattern as Delete but uses the particular-product service methods and a
        // ManageProducts check.
        ParticularProduct particularProduct = await _productRewardsService.GetParticularProductByIdAsync(id);
        if (particularProduct is null)
            return new NullJsonResult();
        await _productRewardsService.DeleteParticularProductAsync(particularProduct);
        await _customerActivityService.InsertActivityAsync("Admin.Plugin.Referral.ProductRewards.DeleteParticularProduct",
            string.Format(await _localizationService.GetResourceAsync("Admin.Plugin.Referral.ProductRewards.ActivityLog.DeleteParticularProduct"), particularProduct.Id),
            particularProduct);
        return new NullJsonResult();
    }

    public async Task<IActionResult> ProductAddPopup()
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProducts))
            return AccessDeniedView();
        // Starts from an empty search model and lets the category factory fill in the dropdowns
        // and paging defaults the popup needs.
        AddProductToCategorySearchModel model = await _categoryModelFactory.PrepareAddProductToCategorySearchModelAsync(new AddProductToCategorySearchModel());
        return View(GetViewName("ProductAddPopup"), model);
    }
    [HttpPost]
    public async Task<IActionResult> ProductAddPopupList(AddProductToCategorySearchModel searchModel)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProducts))
            return await AccessDeniedDataTablesJson();

        AddProductToCategoryListModel model = await _categoryModelFactory.PrepareAddProductToCategoryListModelAsync(searchModel);
        return Json(model);
    }
    /// <summary>
    /// FormValueRequired("save") means this overload handles only posts whose form carries a "save"
    /// value. Other posts to ProductAddPopup do not reach it.
    /// </summary>
    [HttpPost]
    [FormValueRequired("save")]
    public async Task<IActionResult> ProductAddPopup(AddProductToCategoryModel model)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProducts))
            return AccessDeniedView();
        // A null selection skips the loop entirely, and the popup still signals a refresh.
        if (model.SelectedProductIds is not null)
        {
            foreach (int id in model.SelectedProductIds)
            {
                Product product = await _productService.GetProductByIdAsync(id);
                // Ids with no matching product are skipped without any error.
                if (product is not null)
                {
                    // The result is used only to check whether any particular product already
                    // exists for this product id. For example, if ids [5, 7] are selected and 5
                    // already has a row, only 7 is inserted. Each insert is awaited before the
                    // next id is checked, so a repeated id in the selection is inserted once.
                    IList<ParticularProduct> particularProducts = await _productRewardsService.GetAllParticularProductsAsync(0, int.MaxValue - 1, product.Id, 0);
                    if (!particularProducts.Any())
                    {
                        await _productRewardsService.InsertParticularProductAsync(new ParticularProduct()
                        {
                            ProductId = id,
                        });
                    }
                }
            }
        }

        // Tells the view to refresh, then returns a new empty search model so the popup starts
        // clean.
        ViewBag.RefreshPage = true;
        return View(GetViewName("ProductAddPopup"), new AddProductToCategorySearchModel());
    }
    /// <summary>
    /// Renders the plugin's tab content for an admin entity page, with the group and id taken from
    /// the request.
    /// </summary>
    public async Task<IActionResult> AdminTabStripContent(string entitygroup = "", int entityid = 0)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
            return AccessDeniedView();
        // With entityid 0 there is no entity to show, so nothing is rendered rather than an empty
        // tab.
        if (entityid == 0)
            return new EmptyResult();
        TabContentSearchModel tabContentSearchModel = new() { EntityGroup = entitygroup, EntityId = entityid };
        tabContentSearchModel = await _productRewardsModelFactory.PrepareTabContentSearchModelAsync(tabContentSearchModel);
        return View(GetViewName("AdminTabStripContent"), tabContentSearchModel);
    }
    [HttpPost]
    public async Task<IActionResult> AdminTabStripContentList(TabContentSearchModel searchModel)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
            return await AccessDeniedDataTablesJson();
        // Both the group and the id are required. A blank group or a zero id returns empty JSON
        // instead of an unfiltered list.
        if (string.IsNullOrWhiteSpace(searchModel.EntityGroup) || searchModel.EntityId == 0)
            return new NullJsonResult();
        // The tab grid is built by the same factory method that builds the main product reward
        // list.
        ProductRewardListModel model = await _productRewardsModelFactory.PrepareProductRewardListModelAsync(searchModel);
        return Json(model);
    }
    #endregion
}
