/*
 * Carries the filter values for an admin search over product rewards, on top of the fields
 * inherited from BaseSearchModel. Date, store, status, email and product filters bind from the
 * search form, and localized resource keys supply their display labels. The constructor creates
 * both select-list collections empty, so a view can enumerate them before anything fills them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Referral.ProductRewards.Models.Admin;

public record ProductRewardSearchModel : BaseSearchModel
{
    #region Ctor

    public ProductRewardSearchModel()
    {
        // The setters stay public, so these lists are non-null only until a caller assigns null.
        AvailableStores = new List<SelectListItem>();
        AvailableStatuses = new List<SelectListItem>();
    }

    #endregion

    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.List.SearchStartDate")]
    [UIHint("DateNullable")]
    public DateTime? SearchStartDate { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.List.SearchEndDate")]
    [UIHint("DateNullable")]
    public DateTime? SearchEndDate { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.List.SearchStore")]
    public int SearchStoreId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.List.SearchStatus")]
    public int SearchStatusId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.List.SearchReferrerEmail")]
    public string SearchReferrerEmail { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.List.SearchReferralEmail")]
    public string SearchReferralEmail { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.List.SearchProduct")]
    public int SearchProductId { get; set; }

    public IList<SelectListItem> AvailableStores { get; set; }

    public bool HideStoresList { get; set; }

    /// <summary>
    /// Starts empty; nothing in this type adds status items.
    /// </summary>
    public IList<SelectListItem> AvailableStatuses { get; set; }

    #endregion
}
