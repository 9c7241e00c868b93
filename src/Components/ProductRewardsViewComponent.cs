/*
 * Renders referral and solicitation messages into storefront widget zones. InvokeAsync checks that
 * the plugin is enabled and a zone is given, then dispatches by zone: the two homepage zones go to
 * the pop-up logic, the order-details and information-page zones render theme views without a
 * model, and every other zone gets the default localized message. The pop-up first tries a
 * referral message built from a product reward whose id comes from the query string. Otherwise it
 * shows the standard solicitation pop-up only when the request has no pop-up cookie, and writes
 * that cookie so later requests skip it. Views are located through theme paths from
 * ResolveViewPathHelper.
 */
using MelveVo.Plugin.Referral.ProductRewards.Helpers;
using MelveVo.Plugin.Referral.ProductRewards.Logger;
using MelveVo.Plugin.Referral.ProductRewards.Models;
using MelveVo.Plugin.Referral.ProductRewards.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;
using System;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Referral.ProductRewards.Components;

/// <summary>
/// Represents the view component to display referral reward messages in the public widget zones
/// </summary>
[ViewComponent(Name = "ProductRewards")]
public class ProductRewardsViewComponent : NopViewComponent
{
    #region Fields

    /// <summary>
    /// Cookie name shared by GenerateCookie, which writes it, and PopUpMessageAsync, which reads
    /// it; both must use this same constant.
    /// </summary>
    const string cookieMessageForPopUpPage = "melvevo.productrewards.popupwindow";

    private readonly IProductRewardsService _productRewardsService;
    private readonly IWorkflowMessageService _workflowMessageService;
    private readonly ILocalizationService _localizationService;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly IWebHelper _webHelper;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ProductRewardsSettings _settings;
    private readonly ZENDATRALogger _logger;
    /// <summary>
    /// Taken from the settings once, in the constructor, and also passed to the logger; Debug
    /// checks it before every log call.
    /// </summary>
    private bool debug;

    #endregion

    #region Ctor

    public ProductRewardsViewComponent(IProductRewardsService productRewardsService,
        IWorkflowMessageService workflowMessageService,
        ILocalizationService localizationService,
        IStoreContext storeContext,
        IWorkContext workContext,
        IWebHelper webHelper,
        IHttpContextAccessor httpContextAccessor,
        ProductRewardsSettings pluginSettings)
    {
        _productRewardsService = productRewardsService;
        _workflowMessageService = workflowMessageService;
        _localizationService = localizationService;
        _storeContext = storeContext;
        _workContext = workContext;
        _webHelper = webHelper;
        _httpContextAccessor = httpContextAccessor;
        _settings = pluginSettings;
        // Captured at construction, so a later change to showDebugInfo affects only instances
        // created after it.
        debug = _settings.showDebugInfo;
        _logger = new ZENDATRALogger(debug);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Debugger for this class
    /// </summary>
    /// <param name="message"></param>
    /// <returns>message logged</returns>
    private async Task Debug(string message)
    {
        if (debug)
        {
            await _logger.LogMessageAsync(message);
        }
    }

    /// <summary>
    /// Generate cookie for PopUpPage
    /// </summary>
    private void GenerateCookie()
    {
        CookieOptions cookie = new CookieOptions();
        // HttpOnly keeps the cookie away from client-side scripts; only the server reads it.
        cookie.HttpOnly = true;

        // A non-positive setting means an effectively permanent cookie: 0 gives now plus five
        // years, while 7 gives now plus seven days.
        if (_settings.TimeExpiredForCookiePopUpPage <= 0)
            cookie.Expires = DateTime.Now.AddYears(5);
        else
            cookie.Expires = DateTime.Now.AddDays(_settings.TimeExpiredForCookiePopUpPage);

        var context = _httpContextAccessor.HttpContext;

        // The old cookie is cleared before the new one is written, so the expiry is reset to the
        // value computed above.
        context.Response.Cookies.Delete(cookieMessageForPopUpPage);

        // Only whether the value is non-empty is checked when reading, so the exact value stored
        // does not matter there.
        context.Response.Cookies.Append(cookieMessageForPopUpPage, ReferralProductRewardsDefaults.Checked, cookie);
    }

    /// <summary>
    /// Invoke PopUpPage
    /// Shows the referral message when a referred product reward is requested,
    /// otherwise the solicitation message once per cookie lifetime
    /// </summary>
    /// <returns></returns>
    public async Task<IViewComponentResult> PopUpMessageAsync()
    {
        var popUpMessage = string.Empty;

        // Referral branch; when it yields no message it falls through to the standard pop-up
        // below.
        if (_settings.EnablePopUpPageMessageReferral)
        {
            int productReferrerId = 0;
            //Get ProductRewardId for build message
            string productRewardQueryString = _webHelper.QueryString<string>(ReferralProductRewardsDefaults.QueryStringRewardReferrerProductId);
            //If the query string is empty don't evaluate values
            if (!string.IsNullOrEmpty(productRewardQueryString) && int.TryParse(productRewardQueryString, out productReferrerId))
            {
                var productReward = await _productRewardsService.GetProductRewardByIdAsync(productReferrerId);

                // An id with no matching reward ends rendering with empty content and does not
                // fall back to the standard pop-up.
                if (productReward == null)
                    return Content(string.Empty);

                // Loads the localized template for the current language and store; the next step
                // expands it with the reward's data.
                popUpMessage = await _localizationService.GetLocalizedSettingAsync(_settings,
                                                x => x.MessageForPopUpPageForReferral,
                                                (await _workContext.GetWorkingLanguageAsync()).Id,
                                                (await _storeContext.GetCurrentStoreAsync()).Id);

                popUpMessage = await _workflowMessageService.GetSolicitationMesageAsync(popUpMessage, (await _workContext.GetWorkingLanguageAsync()).Id, productReward);

                // An empty expanded message falls through to the standard pop-up path.
                if (!string.IsNullOrWhiteSpace(popUpMessage))
                {
                    var referralModel = new SolicitationMessageModel()
                    {
                        SolicitationMessage = popUpMessage
                    };

                    var referralThemesPath = await ResolveViewPathHelper.GetThemesPathAsync("RewardsPopUpPage");

                    // This branch neither checks nor sets the cookie, so the referral pop-up
                    // appears on every request that carries a valid id.
                    return View(referralThemesPath, referralModel);
                }
            }
        }

        // The standard pop-up has its own switch, separate from the referral one.
        if (!_settings.EnablePopUpPageMessage)
            return Content(string.Empty);

        popUpMessage = await _localizationService.GetLocalizedSettingAsync(_settings,
                                    x => x.SolicitationMessagePopUp,
                                    (await _workContext.GetWorkingLanguageAsync()).Id,
                                    (await _storeContext.GetCurrentStoreAsync()).Id);

        // Checked before the cookie, so an empty message never writes a cookie.
        if (string.IsNullOrWhiteSpace(popUpMessage))
            return Content(string.Empty);

        var model = new SolicitationMessageModel()
        {
            SolicitationMessage = popUpMessage
        };

        //if cookie was set before, don't show PopUp Page
        if (!string.IsNullOrEmpty(_httpContextAccessor.HttpContext.Request.Cookies[cookieMessageForPopUpPage]))
            return Content(string.Empty);

        // Reached only when the request had no pop-up cookie; writing it now hides the standard
        // pop-up on later requests until it expires.
        GenerateCookie();

        // Same view as the referral branch, but with the standard message.
        var themesPath = await ResolveViewPathHelper.GetThemesPathAsync("RewardsPopUpPage");

        return View(themesPath, model);
    }

    /// <summary>
    /// Invoke widgets
    /// </summary>
    /// <param name="widgetZone"></param>
    /// <returns></returns>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone)
    {
        // Plugin-wide switch, checked before any zone is examined.
        if (!_settings.Enabled)
            return Content(string.Empty);

        if (string.IsNullOrWhiteSpace(widgetZone))
            return Content(string.Empty);

        // Both homepage zones share the same pop-up logic and cookie.
        switch (widgetZone)
        {
            case PublicWidgetZones.HomepageTopMenu:
                return await PopUpMessageAsync();
            case PublicWidgetZones.HomepageAfterTopMenu:
                return await PopUpMessageAsync();
            case PublicWidgetZones.OrderDetailsAfterOrderSummary:
                // Renders a theme view without passing any model.
                return await AfterOrderSummery();
            case PublicWidgetZones.InformationPageAfterBody:
                return await AfterBodyInformationPage();
        }

        // Any zone not matched above renders the default localized solicitation message.
        return await DefaultWidget();
    }

    /// <summary>
    /// Invoke widget with standard message
    /// ORDER DETAIL PAGE
    /// </summary>
    /// <returns></returns>
    private async Task<IViewComponentResult> AfterOrderSummery()
    {
        // No model is passed; the view gets nothing from this component.
        var themesPath = await ResolveViewPathHelper.GetThemesPathAsync("SolicitationMessageOrderDetail");

        return View(themesPath);
    }    
    
    /// <summary>
    /// Invoke widget with the localized solicitation message
    /// </summary>
    /// <returns></returns>
    private async Task<IViewComponentResult> DefaultWidget()
    {
        // Resolved for the working language and current store, like the pop-up messages.
        var solicitationMessage = await _localizationService.GetLocalizedSettingAsync(_settings,
                                    x => x.SolicitationMessage,
                                    (await _workContext.GetWorkingLanguageAsync()).Id,
                                    (await _storeContext.GetCurrentStoreAsync()).Id);

        // An empty message renders nothing rather than an empty view.
        if (string.IsNullOrWhiteSpace(solicitationMessage))
            return Content(string.Empty);

        var model = new SolicitationMessageModel()
        {
            SolicitationMessage = solicitationMessage
        };

        var themesPath = await ResolveViewPathHelper.GetThemesPathAsync("InformationMessageSolaction");

        return View(themesPath, model);
    }    
    
    /// <summary>
    /// Invoke widget with standard message
    /// Information page widget
    /// </summary>
    /// <returns></returns>
    private async Task<IViewComponentResult> AfterBodyInformationPage()
    {
        // As with the order summary, the view is rendered without a model.
        var themesPath = await ResolveViewPathHelper.GetThemesPathAsync("InformationSolicitationMessage");

        return View(themesPath);
    }    
    
    #endregion
}
