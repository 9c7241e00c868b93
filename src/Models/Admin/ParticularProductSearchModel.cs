/*
 * Holds the admin filter for listing product rewards by store: SearchStoreId carries the chosen
 * store, AvailableStores the selectable entries, and HideStoresList a flag to hide that list.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Referral.ProductRewards.Models.Admin;

/// <summary>    
/// Represents the ParticularProduct search model
/// </summary>
public record ParticularProductSearchModel : BaseSearchModel
{
    #region Ctor
    public ParticularProductSearchModel()
    {
        // The constructor starts with an empty list, so callers can add store entries without
        // checking for null.
        AvailableStores = new List<SelectListItem>();
    }
    #endregion
    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.List.SearchStore")]
    public int SearchStoreId { get; set; }
    public IList<SelectListItem> AvailableStores { get; set; }
    public bool HideStoresList { get; set; }

    #endregion
}
