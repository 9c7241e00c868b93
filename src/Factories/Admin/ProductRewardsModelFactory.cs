/*
 * Builds the admin-side view models for referral product rewards and for the particular-products
 * list, each list paired with a search model that fills dropdowns and grid paging. The
 * search-model methods run first to fill store and status choices. The list methods then turn the
 * search fields into filter arguments, fetch one page of entities from the rewards service, and
 * map each row through a per-entity helper. That helper looks up the store, customer and product
 * by id to fill display names.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using MelveVo.Plugin.Referral.ProductRewards.Logger;
using MelveVo.Plugin.Referral.ProductRewards.Models.Admin;
using MelveVo.Plugin.Referral.ProductRewards.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.Routing;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Extensions;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Referral.ProductRewards.Factories.Admin;

public class ProductRewardsModelFactory : IProductRewardsModelFactory {
    private readonly IUrlHelperFactory _urlHelperFactory;
    private readonly IActionContextAccessor _actionContextAccessor;
    private readonly IBaseAdminModelFactory _baseAdminModelFactory;
    private readonly IProductRewardsService _productRewardsService;
    private readonly IStoreService _storeService;
    private readonly ICustomerService _customerService;
    private readonly IProductService _productService;
    private readonly ILocalizationService _localizationService;
    private readonly IDateTimeHelper _dateTimeHelper;
    /// <summary>
    /// Plugin settings; only the debug flag is read from them, once, in the constructor.
    /// </summary>
    private readonly ProductRewardsSettings _ownsettings;
    private readonly CatalogSettings _catalogSettings;
    private readonly ZENDATRALogger _logger;
    /// <summary>
    /// Copied from the settings at construction, so a later settings change does not reach an
    /// existing factory instance.
    /// </summary>
    private bool _showDebugInfo = false;

    public ProductRewardsModelFactory(IUrlHelperFactory urlHelperFactory, IActionContextAccessor actionContextAccessor, IBaseAdminModelFactory baseAdminModelFactory, IProductRewardsService productRewardsService, IStoreService storeService,  ICustomerService customerService, IProductService productService, ILocalizationService localizationService, IDateTimeHelper dateTimeHelper, ProductRewardsSettings productRewardsSettings, CatalogSettings catalogSettings) {
        _urlHelperFactory = urlHelperFactory;
        _actionContextAccessor = actionContextAccessor;
        _baseAdminModelFactory = baseAdminModelFactory;
        _productRewardsService = productRewardsService;
        _storeService = storeService;
        _customerService = customerService;
        _productService = productService;
        _localizationService = localizationService;
        _dateTimeHelper = dateTimeHelper;
        _ownsettings = productRewardsSettings;
        _catalogSettings = catalogSettings;
        _showDebugInfo = _ownsettings.showDebugInfo;
        _logger = new ZENDATRALogger(_showDebugInfo);
    }

    /// <summary>
    /// Writes through the plugin logger only when the debug flag was on at construction; otherwise
    /// it returns without logging.
    /// </summary>
    private async Task LogErrorAsync(string message) {
        if (!_showDebugInfo)
            return;

        await _logger.LogMessageAsync(message);
    }

    /// <summary>
    /// Maps one reward to its grid row, filling in names that the entity holds only as ids. A
    /// missing store gives an empty store name, and a missing product gives "Not found".
    /// </summary>
    protected async Task<ProductRewardModel> PrepareProductRewardModelAsync(ProductReward productReward) {
        var productRewardModel = productReward.ToModel<ProductRewardModel>();
        var store = await _storeService.GetStoreByIdAsync(productReward.StoreId);
        productRewardModel.StoreName = store != null ? store.Name : "";
        productRewardModel.CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(productReward.CreatedOnUtc, DateTimeKind.Utc);
        productRewardModel.ProductRewardStatus = await _localizationService.GetLocalizedEnumAsync(productReward.ProductRewardStatus);
        var referrer = await _customerService.GetCustomerByIdAsync(productReward.CustomerId);
        // A deleted referrer, or one without an email, overrides the localized status with the
        // Discarded text and shows zero points. Only the customer name differs between the two
        // cases: empty versus "Not found".
        if (referrer == null) {
            productRewardModel.ProductRewardStatus = await _localizationService.GetResourceAsync("Plugins.MelveVo.ProductRewards.Discarded");
            productRewardModel.Points = 0;
            productRewardModel.CustomerName = "";
        } else if (string.IsNullOrWhiteSpace(referrer.Email)) {
            productRewardModel.ProductRewardStatus = await _localizationService.GetResourceAsync("Plugins.MelveVo.ProductRewards.Discarded");
            productRewardModel.Points = 0;
            productRewardModel.CustomerName = "Not found";
        } else {
            productRewardModel.CustomerName = referrer.Email;
        }
        var product = await _productService.GetProductByIdAsync(productReward.ProductId);
        productRewardModel.ProductName = product != null ? product.Name : "Not found";
        // An OrderId of 0 means no linked order, so no link is built. For OrderId 42 the link
        // points to the resolved "~/Admin/Order/Edit/42", and its text is the localized order
        // label followed by 42.
        if (productReward.OrderId != 0) {
            var urlHelper = _urlHelperFactory.GetUrlHelper(_actionContextAccessor.ActionContext);
            var strOrder = await _localizationService.GetResourceAsync("Plugins.MelveVo.ProductRewards.Product.Fields.Order");
            productRewardModel.OrderHTML = "<a class='btn btn-default' href='" + urlHelper.Content("~/Admin/Order/Edit/" + productReward.OrderId.ToString()) + "'><i class='fa fa-pencil-square-o'></i>" + strOrder + productReward.OrderId.ToString() + "</a>";
        }
        return productRewardModel;
    }

    protected async Task<ParticularProductModel> PrepareParticularProductModelAsync(ParticularProduct particularProduct) {
        var particularProductModel = particularProduct.ToModel<ParticularProductModel>();
        var store = await _storeService.GetStoreByIdAsync(particularProduct.StoreId);
        particularProductModel.StoreName = store != null ? store.Name : "";
        var product = await _productService.GetProductByIdAsync(particularProduct.ProductId);
        particularProductModel.ProductName = product != null ? product.Name : "Not found";
        return particularProductModel;
    }

    /// <summary>
    /// Prepares the filter form for the rewards list. It must run before the list method, because
    /// that method reads the chosen store and status ids.
    /// </summary>
    public virtual async Task<ProductRewardSearchModel> PrepareProductRewardSearchModelAsync(ProductRewardSearchModel searchModel) {
        if (searchModel == null) {
            throw new ArgumentNullException(nameof(searchModel));
        }
        await _baseAdminModelFactory.PrepareStoresAsync(searchModel.AvailableStores, true);
        // The store picker is hidden when store limits are ignored, or when the prepared list
        // leaves nothing to choose.
        searchModel.HideStoresList = _catalogSettings.IgnoreStoreLimitations || searchModel.AvailableStores.SelectionIsNotPossible();
        // Sent only selects the enum type; the list holds every status value.
        searchModel.AvailableStatuses = (await ProductRewardStatus.Sent.ToSelectListAsync(false)).ToList();
        // The leading item with value "0" means "any status". The list method turns a status id of
        // 0 into a null filter.
        searchModel.AvailableStatuses.Insert(0, new SelectListItem() { Value = "0", Text = await _localizationService.GetResourceAsync("Plugins.MelveVo.ProductRewards.SearchStatus") });
        searchModel.SetGridPageSize();
        return searchModel;
    }

    public virtual async Task<ProductRewardListModel> PrepareProductRewardListModelAsync(ProductRewardSearchModel searchModel) {
        if (searchModel == null) {
            throw new ArgumentNullException(nameof(searchModel));
        }
        // Dates entered in the admin's time zone are converted to UTC to match the stored creation
        // times.
        DateTime? startDateValue = searchModel.SearchStartDate.HasValue
            ? _dateTimeHelper.ConvertToUtcTime(searchModel.SearchStartDate.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync())
            : null;
        // One day is added to the end date so that the bound moves to the start of the following
        // day. This way rewards created during the chosen end day still fall inside the range.
        DateTime? endDateValue = searchModel.SearchEndDate.HasValue
            ? _dateTimeHelper.ConvertToUtcTime(searchModel.SearchEndDate.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync()).AddDays(1)
            : null;
        var referrerId = 0;
        // A referrer email that matches no customer returns an empty grid at once, so no
        // unfiltered query runs. Without an email, the referrer id stays 0.
        if (!string.IsNullOrWhiteSpace(searchModel.SearchReferrerEmail)) {
            var referrer = await _customerService.GetCustomerByEmailAsync(searchModel.SearchReferrerEmail);
            if (referrer == null)
                return new ProductRewardListModel { Data = Array.Empty<ProductRewardModel>(), Draw = searchModel.Draw };
            referrerId = referrer.Id;
        }
        ProductRewardStatus? status = searchModel.SearchStatusId > 0 ? (ProductRewardStatus)searchModel.SearchStatusId : null;
        // Page minus one gives the page index passed to the service, so grid page 1 becomes index
        // 0.
        IPagedList<ProductReward> productRewards = await _productRewardsService.GetAllProductRewardsAsync(startDateValue, endDateValue, referrerId, searchModel.SearchReferralEmail, searchModel.SearchProductId, searchModel.Page - 1, searchModel.PageSize, searchModel.SearchStoreId, 0, status);
        // The mapping delegate runs each reward on the page through the row helper. Every row does
        // its own store, customer and product lookups.
        return await new ProductRewardListModel().PrepareToGridAsync(searchModel, productRewards, () => productRewards.SelectAwait(async (ProductReward x) => await PrepareProductRewardModelAsync(x)));
    }

    /// <summary>
    /// Same store-picker preparation as the rewards search, but without a status list.
    /// </summary>
    public virtual async Task<ParticularProductSearchModel> PrepareParticularProductSearchModelAsync(ParticularProductSearchModel searchModel) {
        if (searchModel == null) {
            throw new ArgumentNullException(nameof(searchModel));
        }
        await _baseAdminModelFactory.PrepareStoresAsync(searchModel.AvailableStores, true);
        searchModel.HideStoresList = _catalogSettings.IgnoreStoreLimitations || searchModel.AvailableStores.SelectionIsNotPossible();
        searchModel.SetGridPageSize();
        return searchModel;
    }

    /// <summary>
    /// Fetches one page of particular products filtered only by store. The rows are mapped to
    /// models that add store and product names.
    /// </summary>
    public virtual async Task<ParticularProductListModel> PrepareParticularProductListModelAsync(ParticularProductSearchModel searchModel) {
        if (searchModel == null) {
            throw new ArgumentNullException(nameof(searchModel));
        }

        var particularProducts = await _productRewardsService.GetAllParticularProductsAsync(searchModel.Page - 1, searchModel.PageSize, 0, searchModel.SearchStoreId);
        return await new ParticularProductListModel().PrepareToGridAsync(searchModel, particularProducts, () => {
                return particularProducts.SelectAwait(async x => await PrepareParticularProductModelAsync(x));
            });
    }

    public virtual Task<TabContentSearchModel> PrepareTabContentSearchModelAsync(TabContentSearchModel searchModel) {
        if (searchModel == null) {
            throw new ArgumentNullException(nameof(searchModel));
        }

        // The store column is hidden when store limits are ignored or exactly one store exists.
        // The count is taken synchronously, so the method returns an already completed task.
        searchModel.HideStoresList = _catalogSettings.IgnoreStoreLimitations || _storeService.GetAllStores().Count() == 1;
        searchModel.SetGridPageSize();
        return Task.FromResult(searchModel);
    }

    /// <summary>
    /// Lists rewards inside an entity's edit tab, where EntityGroup tells whether EntityId is a
    /// product or a customer.
    /// </summary>
    public virtual async Task<ProductRewardListModel> PrepareProductRewardListModelAsync(TabContentSearchModel searchModel) {
        if (searchModel == null) {
            throw new ArgumentNullException(nameof(searchModel));
        }
        int productId = 0;
        // The group name is compared without regard to case. For example, "customer" with EntityId
        // 7 gives customerId 7 and productId 0, and any other group leaves both ids at 0.
        if (searchModel.EntityGroup.Equals("Product", StringComparison.InvariantCultureIgnoreCase)) {
            productId = searchModel.EntityId;
        }
        int customerId = searchModel.EntityGroup.Equals("Customer", StringComparison.InvariantCultureIgnoreCase) ? searchModel.EntityId : 0;
        // Date, referral-email, store and status filters are not applied here; only the entity id
        // and paging narrow the result.
        IPagedList<ProductReward> productRewards = await _productRewardsService.GetAllProductRewardsAsync(null, null, customerId, null, productId, searchModel.Page - 1, searchModel.PageSize);
        return await new ProductRewardListModel().PrepareToGridAsync(searchModel, productRewards, () => productRewards.SelectAwait(async (ProductReward x) => await PrepareProductRewardModelAsync(x)));
    }
}
