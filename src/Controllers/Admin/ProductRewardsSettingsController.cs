/*
 * Renders and saves the admin configuration page for the referral product-rewards plugin on
 * nopCommerce. The GET action loads the settings for the active store scope, maps them to a model
 * and adds per-language messages, per-store override flags, widget zones read from an XML file
 * under App_Data, a discount list and the ids of three message templates. The POST action writes
 * the form back, saving some values for all stores and others per store, clears the caches and
 * then calls the GET action to redraw the page. Two more actions clear or download the plugin's
 * log file. Every public action first checks the ManageCustomers permission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ProductRewards.Logger;
using MelveVo.Plugin.Referral.ProductRewards.Models.Admin;
using MelveVo.Plugin.Referral.ProductRewards.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Configuration;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;

namespace MelveVo.Plugin.Referral.ProductRewards.Controllers.Admin;

/// <summary>
/// Only admin-area routes reach this controller; each action also runs its own permission check
/// before doing any work.
/// </summary>
[AuthorizeAdmin]
[Area(AreaNames.Admin)]
public class ProductRewardsSettingsController : BasePluginController
{
	private readonly ISettingService settingService;
	private readonly IStoreService storeService;
	private readonly IDiscountService discountService;
	private readonly ILanguageService languageService;
	private readonly ILocalizationService localizationService;
	private readonly INotificationService notificationService;
	private readonly IMessageTemplateService messageTemplateService;
	private readonly IPermissionService permissionService;
	private readonly IWorkContext workContext;
	private readonly IStoreContext storeContext;
	private readonly IStaticCacheManager cacheManager;
	private readonly INopFileProvider fileProvider;
	/// <summary>
	/// Created in the constructor, so each controller instance has its own object; its IsExpired,
	/// IsRegisted and StoreUrl values feed the page and its error notifications.
	/// </summary>
	private readonly TestDataPlugin _testDataPlugin;
	/// <summary>
	/// Read once when the controller is built, so a change to showDebugInfo saved in a POST does
	/// not reach this instance's logger or LogDebugAsync.
	/// </summary>
	private bool _showDebugInfo;
	private readonly ZENDATRALogger _zendaTraLogger;

	/// <summary>
	/// Uses the synchronous LoadSetting with no store id, so the debug flag that sets up the logger
	/// comes from the settings for all stores, not from the active store scope.
	/// </summary>
	public ProductRewardsSettingsController(ISettingService settingService, IStoreService storeService, IDiscountService discountService, ILanguageService languageService, ILocalizationService localizationService, INotificationService notificationService, IMessageTemplateService messageTemplateService, IPermissionService permissionService, IWorkContext workContext, IStoreContext storeContext, IStaticCacheManager cacheManager, INopFileProvider fileProvider)
	{
		this.settingService = settingService;
		this.storeService = storeService;
		this.discountService = discountService;
		this.languageService = languageService;
		this.localizationService = localizationService;
		this.notificationService = notificationService;
		this.messageTemplateService = messageTemplateService;
		this.permissionService = permissionService;
		this.workContext = workContext;
		this.storeContext = storeContext;
		this.cacheManager = cacheManager;
		this.fileProvider = fileProvider;
		this._testDataPlugin = new TestDataPlugin();
		var pluginSettings = settingService.LoadSetting<ProductRewardsSettings>();
		_showDebugInfo = pluginSettings.showDebugInfo;
		_zendaTraLogger = new ZENDATRALogger(_showDebugInfo);
	}

	public async Task<IActionResult> Configure()
	{
		if (!await permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
			return AccessDeniedView();

		// Runs on every GET before the model is built, so the locale resources the page looks up
		// are updated first.
		await InstallLocaleResources.UpdateAsync();

		var storeScope = await storeContext.GetActiveStoreScopeConfigurationAsync();
		var pluginSettings = await settingService.LoadSettingAsync<ProductRewardsSettings>(storeScope);
		// storeScope is 0 when the admin has no single store selected, and then the values loaded
		// are the ones shared by all stores.
		var model = pluginSettings.ToSettingsModel<ProductRewardsSettingsModel>();

		model.ActiveStoreScopeConfiguration = storeScope;
		model.IsRegisted = _testDataPlugin.IsRegisted;
		model.StoreUrl = _testDataPlugin.StoreUrl;

		// AddLocalesAsync adds one locale entry per language and runs this callback for each; the
		// arguments after languageId ask for store 0 and no default fallback, so a language with
		// no saved translation shows an empty field.
		await AddLocalesAsync(languageService, model.Locales, async (locale, languageId) =>
		{
			locale.SolicitationMessage = await localizationService.GetLocalizedSettingAsync(pluginSettings, x => x.SolicitationMessage, languageId, 0, false, false);
			locale.SolicitationMessagePopUp = await localizationService.GetLocalizedSettingAsync(pluginSettings, x => x.SolicitationMessagePopUp, languageId, 0, false, false);
			locale.MessageForEmailAFriendPage = await localizationService.GetLocalizedSettingAsync(pluginSettings, x => x.MessageForEmailAFriendPage, languageId, 0, false, false);
			locale.MessageForPopUpPageForReferral = await localizationService.GetLocalizedSettingAsync(pluginSettings, x => x.MessageForPopUpPageForReferral, languageId, 0, false, false);
		});

		// Override checkboxes are only worked out for a single store; at scope 0 they keep the
		// model's default value.
		if (storeScope > 0)
		{
			model.Enabled_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.Enabled, storeScope);

			model.Points_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.Points, storeScope);
			model.FriendsRequiredPurchase_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.FriendsRequiredPurchase, storeScope);
			model.ReferringRequiredPurchase_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.ReferringRequiredPurchase, storeScope);
			model.DiscountID_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.DiscountID, storeScope);

			model.EnablePopUpPageMessage_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.EnablePopUpPageMessage, storeScope);
			model.EnablePopUpPageMessageOnlyOnMainPage_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.EnablePopUpPageMessageOnlyOnMainPage, storeScope);
			model.SolicitationMessagePopUp_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.SolicitationMessagePopUp, storeScope);
			model.SolicitationMessage_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.SolicitationMessage, storeScope);
			model.MessageForEmailAFriendPage_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.MessageForEmailAFriendPage, storeScope);
			model.CheckedWidgetZones_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.WidgetZones, storeScope);
			model.EnablePopUpPageMessageReferral_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.EnablePopUpPageMessageReferral, storeScope);
			model.EnableForParticularProducts_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.EnableForParticularProducts, storeScope);
			model.MessageForPopUpPageForReferral_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.MessageForPopUpPageForReferral, storeScope);
			model.TimeExpiredForCookiePopUpPage_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.TimeExpiredForCookiePopUpPage, storeScope);


		}

		// If the widget-zone file is missing or can't be parsed, this list comes back short or
		// empty and the page simply offers fewer zones.
		foreach (var item in await GetWidgetZonesAsync())
			model.AvailableWidgetZones.Add(item);

		// The first option, with value "0", lets DiscountID be saved as 0 when no discount is
		// chosen; the list that follows holds every discount, hidden ones too.
		model.AvailableDiscounts.Add(new SelectListItem { Text = "Skip discount", Value = "0" });
		foreach (var discount in await discountService.GetAllDiscountsAsync(showHidden: true))
			model.AvailableDiscounts.Add(new SelectListItem { Text = discount.Name, Value = discount.Id.ToString() });

		// Each template is looked up by system name with store id 0 and only the first match is
		// used; if none is found, the matching template id keeps the model's default value.
		var emailTemplate = (await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplateReferralMessage.SystemName, 0)).FirstOrDefault();
		if (emailTemplate is not null)
			model.ReferralMessageTemplateId = emailTemplate.Id;

		var emailTemplateAddPoints = (await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplateAddPoints.SystemName, 0)).FirstOrDefault();
		if (emailTemplateAddPoints is not null)
			model.AddPointsMessageTemplateId = emailTemplateAddPoints.Id;

		var emailTemplateRemovePoints = (await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplateRemovePoints.SystemName, 0)).FirstOrDefault();
		if (emailTemplateRemovePoints is not null)
			model.RemovePointsMessageTemplateId = emailTemplateRemovePoints.Id;
		// Called last, so its error notifications are queued alongside the view that is about to
		// be returned.
		await GetTestData();

		return View(GetViewPath("Configure"), model);
	}

	/// <summary>
	/// When debug output is off, returns a task that has already finished, so callers can await it
	/// without writing anything.
	/// </summary>
	private Task LogDebugAsync(string message)
	{
		if (!_showDebugInfo)
			return Task.CompletedTask;
		return _zendaTraLogger.LogMessageAsync(message);
	}

	private void ShowErrorNotification(string message, bool encode = true)
	{
		notificationService.ErrorNotification(message, encode);
	}

	private void ShowSuccessNotification(string message, bool encode = true)
	{
		notificationService.SuccessNotification(message, encode);
	}

	/// <summary>
	/// For example, "Configure" becomes
	/// "~/Plugins/MelveVo.Plugin.Referral.ProductRewards/Views/Configure.cshtml".
	/// </summary>
	private string GetViewPath(string name)
	{
		return "~/Plugins/MelveVo.Plugin.Referral.ProductRewards/Views/" + name + ".cshtml";
	}

	/// <summary>
	/// The file has a .txt extension but is read as XML; each text node becomes one zone name, so
	/// "&lt;zones&gt;&lt;z&gt;home_page_top&lt;/z&gt;&lt;/zones&gt;" gives the single entry
	/// "home_page_top".
	/// </summary>
	private async Task<IList<string>> GetWidgetZonesAsync()
	{
		IList<string> list = new List<string>();
		string filePath = fileProvider.MapPath("~/App_Data/ZENDATRADataWidgetZone.txt");
		try
		{
			using var xmlTextReader = new System.Xml.XmlTextReader(filePath);
			// With DTD processing ignored and the resolver set to null, the reader does not load
			// any external entity or DTD named in the file.
			xmlTextReader.DtdProcessing = System.Xml.DtdProcessing.Ignore;
			xmlTextReader.XmlResolver = null;
			while (xmlTextReader.Read())
			{
				switch (xmlTextReader.NodeType)
				{
				// Only Text nodes are kept; whitespace between elements comes back as a different
				// node type and is skipped, and so are CDATA sections and attributes.
				case System.Xml.XmlNodeType.Text:
					list.Add(xmlTextReader.Value);
					break;
				case System.Xml.XmlNodeType.Element:
				case System.Xml.XmlNodeType.EndElement:
					break;
				}
			}
		}
		catch (Exception exc)
		{
			// Any read or parse error is logged through the logger resolved from the engine, and
			// the zones collected before the error are still returned.
			var logger = EngineContext.Current.Resolve<ILogger>();
			if (logger != null)
				await logger.ErrorAsync(exc.Message, exc);
		}

		return list;
	}

	[HttpPost]
	public async Task<IActionResult> Configure(ProductRewardsSettingsModel model)
	{
		if (!await permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
			return AccessDeniedView();

		// An invalid form is not echoed back: the GET action redraws the page from the stored
		// settings.
		if (!ModelState.IsValid)
			return await Configure();

		var storeScope = await storeContext.GetActiveStoreScopeConfigurationAsync();
		var pluginSettings = await settingService.LoadSettingAsync<ProductRewardsSettings>(storeScope);

		// The posted values are laid over the settings loaded for the current scope; the lines
		// below then clamp and fix up some of them before anything is saved.
		pluginSettings = model.ToSettings(pluginSettings);

		// A negative value such as -5 is stored as 0.
		if (pluginSettings.Points < 0)
			pluginSettings.Points = 0;

		// Zero or a negative value falls back to 1825.
		if (pluginSettings.TimeExpiredForCookiePopUpPage <= 0)
			pluginSettings.TimeExpiredForCookiePopUpPage = 1825;

		var text = "";
		if(model.CheckedWidgetZones is not null)
			text = string.Join(",", model.CheckedWidgetZones);

		// The zones are joined with a trailing comma, so ["a","b"] is saved as "a,b,", while null
		// or empty selections are saved as "".
		pluginSettings.WidgetZones = text + (string.IsNullOrWhiteSpace(text) ? "" : ",");
		pluginSettings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();

		// showDebugInfo and SerialNumber are always saved under store 0, whatever scope is active,
		// so they apply to all stores.
		await settingService.SaveSettingAsync(pluginSettings, x => x.showDebugInfo, 0, false);

		await settingService.SaveSettingAsync(pluginSettings, x => x.SerialNumber, 0, false);
		
		// For each per-store setting, the value is saved for the current scope if it is overridden
		// or the scope is 0, and the store-specific row is removed otherwise; the false argument
		// skips the cache clear on every save so the cache is cleared once after the batch.
		await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
		
		await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.Points, model.Points_OverrideForStore, storeScope, false);
		await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.FriendsRequiredPurchase, model.FriendsRequiredPurchase_OverrideForStore, storeScope, false);
		await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.ReferringRequiredPurchase, model.ReferringRequiredPurchase_OverrideForStore, storeScope, false);
		await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.DiscountID, model.DiscountID_OverrideForStore, storeScope, false);

		await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.EnablePopUpPageMessage, model.EnablePopUpPageMessage_OverrideForStore, storeScope, false);
		await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.EnablePopUpPageMessageOnlyOnMainPage, model.EnablePopUpPageMessageOnlyOnMainPage_OverrideForStore, storeScope, false);
		await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.SolicitationMessage, model.SolicitationMessage_OverrideForStore, storeScope, false);
		await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.SolicitationMessagePopUp, model.SolicitationMessagePopUp_OverrideForStore, storeScope, false);
		await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.MessageForEmailAFriendPage, model.MessageForEmailAFriendPage_OverrideForStore, storeScope, false);
		await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.EnablePopUpPageMessageReferral, model.EnablePopUpPageMessageReferral_OverrideForStore, storeScope, false);
		await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.EnableForParticularProducts, model.EnableForParticularProducts_OverrideForStore, storeScope, false);
		await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.MessageForPopUpPageForReferral, model.MessageForPopUpPageForReferral_OverrideForStore, storeScope, false);
		await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.TimeExpiredForCookiePopUpPage, model.TimeExpiredForCookiePopUpPage_OverrideForStore, storeScope, false);
		await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.WidgetZones, model.CheckedWidgetZones_OverrideForStore, storeScope, false);


		//now clear settings cache
		await settingService.ClearCacheAsync();

		// Translations are saved per language, one call per field, for every entry the form posts
		// back.
		foreach (var localized in model.Locales)
		{
			await localizationService.SaveLocalizedSettingAsync(pluginSettings, x => x.SolicitationMessage, localized.LanguageId, localized.SolicitationMessage);
			await localizationService.SaveLocalizedSettingAsync(pluginSettings, x => x.SolicitationMessagePopUp, localized.LanguageId, localized.SolicitationMessagePopUp);
			await localizationService.SaveLocalizedSettingAsync(pluginSettings, x => x.MessageForEmailAFriendPage, localized.LanguageId, localized.MessageForEmailAFriendPage);
			await localizationService.SaveLocalizedSettingAsync(pluginSettings, x => x.MessageForPopUpPageForReferral, localized.LanguageId, localized.MessageForPopUpPageForReferral);
		}

		// Clears the whole static cache, not just the settings cache cleared above, so cached
		// output based on the old values is rebuilt.
		await cacheManager.ClearAsync();
		// Refreshed before the page is redrawn, so the GET action that follows reads the updated
		// IsRegisted and IsExpired state.
		await _testDataPlugin.RefreshRegisterAsync();

		var successMessage = await localizationService.GetResourceAsync("Admin.Configuration.Success");

		ShowSuccessNotification(successMessage);

		// Reuses the GET action, so the page shows the settings just saved, read back from
		// storage.
		return await Configure();
	}

	/// <summary>
	/// An expired state shows only the expired notification and returns early; otherwise a
	/// not-registered state shows its own notification.
	/// </summary>
	private async Task GetTestData()
	{
		if (_testDataPlugin.IsExpired)
		{
			var str = await localizationService.GetResourceAsync("Dlg.Loyalty.isExpired");
			ShowErrorNotification(str);
			return;
		}

		if (!_testDataPlugin.IsRegisted)
		{
			var str = await localizationService.GetResourceAsync("Dlg.Loyalty.isNotRegistered");
			ShowErrorNotification(str);
		}
	}

	public async Task<IActionResult> ClearLogFile()
	{
		if (!await permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
			return AccessDeniedView();

		// Clears the log and then redirects to the configuration page, so nothing is shown except
		// the page itself.
		_zendaTraLogger.ClearLogFile();

		return RedirectToAction("Configure", "ProductRewardsSettings", new { pluginFriendlyName = "" });
	}

	public async Task<IActionResult> GetLogFile()
	{
		if (!await permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
			return AccessDeniedView();

		// When the logger returns null, no file is sent and the admin is redirected to the
		// configuration page; otherwise the bytes are sent as a download named after the log file.
		byte[] fileData = await _zendaTraLogger.ReadAllBytesAsync();
		if (fileData != null)
			return File(fileData, "application/octet-stream", fileProvider.GetFileName(_zendaTraLogger.GetLogFilePath()));
		else
			return RedirectToAction("Configure", "ProductRewardsSettings", new { pluginFriendlyName = "ZENDATRA.Loyalty.Vkontakte" });
	}
}
