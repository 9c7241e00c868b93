/*
 * Carries the plugin's admin settings between an admin view and its controller as a Nop framework
 * model, and holds no logic of its own. Most settings appear as a value property followed by a
 * boolean named with the _OverrideForStore suffix, which is available alongside
 * ActiveStoreScopeConfiguration. Translated message text travels in Locales, one nested entry per
 * language, and is separate from the default message strings.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Referral.ProductRewards.Models.Admin;

/// <summary>
/// Being a record, equality compares every property by value, but the list properties are compared
/// by reference, so two models with equal list contents in different list instances are not equal.
/// </summary>
public record ProductRewardsSettingsModel : BaseNopModel, ISettingsModel, ILocalizedModel<ProductRewardsSettingsModel.ProductRewardsLocalizedModel>
{
    #region Ctor

    /// <summary>
    /// The three collections start empty rather than null, so code that fills or reads them needs
    /// no null check; CheckedWidgetZones is not created here and stays null until something assigns
    /// it.
    /// </summary>
    public ProductRewardsSettingsModel()
    {
       
        AvailableWidgetZones = new List<string>();
        Locales = new List<ProductRewardsLocalizedModel>();
        AvailableDiscounts = new List<SelectListItem>();        
    }
    #endregion

    #region Properties

    /// <summary>
    /// Required by ISettingsModel; it holds the identifier of the store scope the page is editing.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }
    
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.Enabled")]
    public bool Enabled { get; set; }
    /// <summary>
    /// Each _OverrideForStore flag belongs to the property directly above it and has no effect
    /// inside this model by itself.
    /// </summary>
    public bool Enabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.Points")]
    public int Points { get; set; }
    public bool Points_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.FriendsRequiredPurchase")]
    public bool FriendsRequiredPurchase { get; set; }
    public bool FriendsRequiredPurchase_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.ReferringRequiredPurchase")]
    public bool ReferringRequiredPurchase { get; set; }
    public bool ReferringRequiredPurchase_OverrideForStore { get; set; }


    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.DiscountID")]
    public int DiscountID { get; set; }
    public bool DiscountID_OverrideForStore { get; set; }

    /// <summary>
    /// Options for a drop-down list, kept beside DiscountID, which holds the chosen value as an
    /// int.
    /// </summary>
    public IList<SelectListItem> AvailableDiscounts { get; set; }


    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.EnablePopUpPageMessage")]
    public bool EnablePopUpPageMessage { get; set; }
    public bool EnablePopUpPageMessage_OverrideForStore { get; set; }


    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.EnablePopUpPageMessageOnlyOnMainPage")]
    public bool EnablePopUpPageMessageOnlyOnMainPage { get; set; }
    public bool EnablePopUpPageMessageOnlyOnMainPage_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.TimeExpiredForCookiePopUpPage")]
    public int TimeExpiredForCookiePopUpPage { get; set; }
    public bool TimeExpiredForCookiePopUpPage_OverrideForStore { get; set; }


    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.SolicitationMessagePopUp")]
    public string SolicitationMessagePopUp { get; set; }
    public bool SolicitationMessagePopUp_OverrideForStore { get; set; }


    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.SolicitationMessage")]
    public string SolicitationMessage { get; set; }
    public bool SolicitationMessage_OverrideForStore { get; set; }


    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.MessageForEmailAFriendPage")]
    public string MessageForEmailAFriendPage { get; set; }
    public bool MessageForEmailAFriendPage_OverrideForStore { get; set; }


    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.EnablePopUpPageMessageReferral")]
    public bool EnablePopUpPageMessageReferral { get; set; }
    public bool EnablePopUpPageMessageReferral_OverrideForStore { get; set; }


    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.EnableForParticularProducts")]
    public bool EnableForParticularProducts { get; set; }
    public bool EnableForParticularProducts_OverrideForStore { get; set; }


    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.MessageForPopUpPageForReferral")]
    public string MessageForPopUpPageForReferral { get; set; }
    public bool MessageForPopUpPageForReferral_OverrideForStore { get; set; }

    

    /// <summary>
    /// Plain string with no display name attribute; the attribute below labels AvailableWidgetZones
    /// instead.
    /// </summary>
    public string WidgetZones { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.WidgetZones")]
    public IList<string> AvailableWidgetZones { get; set; }       
    /// <summary>
    /// Array form of the selected zones, and the only widget-zone member with an _OverrideForStore
    /// flag.
    /// </summary>
    public string[] CheckedWidgetZones { get; set; }
    public bool CheckedWidgetZones_OverrideForStore { get; set; }


    /// <summary>
    /// From here to the end of the properties, no member has an _OverrideForStore partner.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.SerialNumber")]
    public string SerialNumber { get; set; }


    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.showDebugInfo")]
    public bool showDebugInfo { get; set; }


    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.StoreUrl")]
    public string StoreUrl { get; set; }

    /// <summary>
    /// These three ids and IsRegisted carry no display name attribute.
    /// </summary>
    public int ReferralMessageTemplateId { get; set; }
    public int AddPointsMessageTemplateId { get; set; }
    public int RemovePointsMessageTemplateId { get; set; }
    public bool IsRegisted { get; set; }

    /// <summary>
    /// Required by ILocalizedModel; the constructor creates it empty, and it only gains entries
    /// when something adds them.
    /// </summary>
    public IList<ProductRewardsLocalizedModel> Locales { get; set; }

    #endregion


    #region Nested classes

    /// <summary>
    /// Mirrors the four message strings of the outer model and reuses the same resource keys, so
    /// the default and translated inputs share labels.
    /// </summary>
    public record ProductRewardsLocalizedModel : ILocalizedLocaleModel
    {
        #region Properties

        /// <summary>
        /// Identifies which language the four strings in this entry belong to.
        /// </summary>
        public int LanguageId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.SolicitationMessage")]
        public string SolicitationMessage { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.SolicitationMessagePopUp")]
        public string SolicitationMessagePopUp { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.MessageForEmailAFriendPage")]
        public string MessageForEmailAFriendPage { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Settings.MessageForPopUpPageForReferral")]
        public string MessageForPopUpPageForReferral { get; set; }


        #endregion
    }
    #endregion
}
