/*
 * Connects the product rewards plugin to nopCommerce. It reports the widget zones the plugin
 * renders in and the view component for each zone, and it adds the plugin's entries to the admin
 * menu. On install, uninstall and update it creates or removes settings, locale resources, message
 * templates and a scheduled task. The widget zone list is two fixed admin zones plus public zones
 * that depend on ProductRewardsSettings and are cached per store and language. The lifecycle
 * methods resolve their services through EngineContext, while widget and menu work uses the
 * injected fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ProductRewards.Components;
using MelveVo.Plugin.Referral.ProductRewards.Components.Admin;
using MelveVo.Plugin.Referral.ProductRewards.Infrastructure.Cache;
using MelveVo.Plugin.Referral.ProductRewards.Logger;
using MelveVo.Plugin.Referral.ProductRewards.Services;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Infrastructure;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Referral.ProductRewards;

/// <summary>
/// nopCommerce calls this class as a widget source through IWidgetPlugin and as an admin menu
/// contributor through IAdminMenuPlugin. Its install, uninstall and update overrides come from
/// BasePlugin.
/// </summary>
public class ProductRewardsPlugin : BasePlugin, IMiscPlugin, IWidgetPlugin, IAdminMenuPlugin
{
    #region Fields

    private readonly ILocalizationService _localizationService;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    /// <summary>
    /// Holds the computed list of public widget zones, stored under a key built from the store id
    /// and the language id.
    /// </summary>
    private readonly IStaticCacheManager _cacheManager;
    private readonly IWebHelper _webHelper;
    /// <summary>
    /// Settings read on every GetWidgetZonesAsync call. Its Enabled flag decides whether any public
    /// zones are returned at all.
    /// </summary>
    private readonly ProductRewardsSettings _productRewardsSettings;

    #endregion

    #region Ctor

    public ProductRewardsPlugin(
        ILocalizationService localizationService,
        IStoreContext storeContext,
        IWorkContext workContext,
        IStaticCacheManager cacheManager,
        IWebHelper webHelper,
        ProductRewardsSettings productRewardsSettings)
    {
        _localizationService = localizationService;
        _storeContext = storeContext;
        _workContext = workContext;
        _cacheManager = cacheManager;
        _webHelper = webHelper;
        _productRewardsSettings = productRewardsSettings;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Appends the value from b.a to the store's base location to build the link used by the
    /// plugin's Configure button.
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        return _webHelper.GetStoreLocation() + global::b.a("", 61474);
    }

    /// <summary>
    /// Builds the zone list in two parts. The two admin zones are always present. The public zones
    /// are added only when the plugin is enabled, and they come from a cached list built from
    /// settings and localized messages.
    /// </summary>
    public async Task<IList<string>> GetWidgetZonesAsync()
    {
        var widgetZones = new List<string>
        {
            AdminWidgetZones.ProductDetailsBlock,
            AdminWidgetZones.CustomerDetailsBlock
        };

        // When the plugin is disabled, only the admin blocks are returned and the cache is neither
        // read nor filled. The admin product and customer blocks therefore still render.
        if (!_productRewardsSettings.Enabled)
        {
            return widgetZones;
        }

        var store = await _storeContext.GetCurrentStoreAsync();
        var language = await _workContext.GetWorkingLanguageAsync();
        // The key includes the store id and language id because the messages checked below are
        // localized per store and language. For example, store 1 with language 2 gets its own
        // entry, separate from store 1 with language 1.
        var cacheKey = _cacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.ProductRewards_Widget_CacheKey, store.Id, language.Id);
        // The factory runs only on a cache miss. After that, changes to settings or messages do
        // not affect the result until this cache entry is removed or expires.
        IEnumerable<string> widgetZonesFromCache = await _cacheManager.GetAsync(cacheKey, async () =>
        {
            IList<string> widgetZones = new List<string>();

            // The three localized texts are fetched only to test whether they are blank. Each one
            // switches its matching group of zones on or off.
            var solicitationMessagePopUp = await _localizationService.GetLocalizedSettingAsync(_productRewardsSettings, x => x.SolicitationMessagePopUp, language.Id, store.Id);
            var solicitationMessage = await _localizationService.GetLocalizedSettingAsync(_productRewardsSettings, x => x.SolicitationMessage, language.Id, store.Id);
            var messageForPopUpPageForReferral = await _localizationService.GetLocalizedSettingAsync(_productRewardsSettings, x => x.MessageForPopUpPageForReferral, language.Id, store.Id);

            // Both product sidebar zones are added whenever the plugin is enabled, whether or not
            // any message text is set.
            widgetZones.Add("productsidebarbloks_classic");
            widgetZones.Add("productsidebarbloks_simple");

            // The page pop-up needs its flag and non-blank text. It renders either only at the top
            // of the home page body, or in content_before, which every page using that zone shows.
            if (_productRewardsSettings.EnablePopUpPageMessage && !string.IsNullOrWhiteSpace(solicitationMessagePopUp))
            {
                if (_productRewardsSettings.EnablePopUpPageMessageOnlyOnMainPage)
                {
                    widgetZones.Add("homepage_after_body_start");
                }
                else
                {
                    widgetZones.Add("content_before");
                }
            }

            // The referral pop-up also targets content_before. When both pop-ups use that zone it
            // is added twice here, and the Distinct below removes the duplicate.
            if (_productRewardsSettings.EnablePopUpPageMessageReferral && !string.IsNullOrWhiteSpace(messageForPopUpPageForReferral))
            {
                widgetZones.Add("content_before");
            }

            // The zones configured in settings are used only when the solicitation message has
            // text. Empty entries are dropped but spaces are not trimmed, so "a,,b," yields a and
            // b, while "a, b" yields a and " b".
            if (!string.IsNullOrWhiteSpace(solicitationMessage))
            {
                foreach (var item in _productRewardsSettings.WidgetZones.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    widgetZones.Add(item);
                }
            }

            // Distinct ensures each zone name appears once in the cached list. Without it, the
            // zone would be listed twice and its component would render twice.
            return widgetZones.Distinct();
        });

        // The cached zones are appended after the two admin zones, so the admin zones always come
        // first in the result.
        widgetZones.AddRange(widgetZonesFromCache);

        return widgetZones;
    }

    /// <summary>
    /// Sends the two admin zones to the admin component and every other zone, including a blank
    /// name, to the public component.
    /// </summary>
    public Type GetWidgetViewComponent(string widgetZone)
    {
        if (string.IsNullOrWhiteSpace(widgetZone))
        {
            return typeof(ProductRewardsViewComponent);
        }

        // The match ignores case, so the zone name "ADMIN..." in any casing still maps to the
        // admin component.
        if (widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock, StringComparison.InvariantCultureIgnoreCase) ||
            widgetZone.Equals(AdminWidgetZones.CustomerDetailsBlock, StringComparison.InvariantCultureIgnoreCase))
        {
            return typeof(ProductRewardsAdminViewComponent);
        }

        return typeof(ProductRewardsViewComponent);
    }

    /// <summary>
    /// False keeps this plugin visible in the admin widget list, where it can be activated or
    /// deactivated.
    /// </summary>
    public bool HideInWidgetList => false;

    /// <summary>
    /// Looks up a shared parent menu node by SystemName and creates it under the root if it is
    /// absent. It then attaches this plugin's node with three children: settings, log, and backup
    /// and delete.
    /// </summary>
    public async Task ManageSiteMapAsync(SiteMapNode rootNode)
    {
        //Find the CompanyName(Special Name of our menu) we are looking for current menu items 
        var companyNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == global::b.a("\u1815\u0b45\ufa15\u7ff4\u7a18\u11f1\uf232\u7722\u5ead\u96e4\ud436\u3f43\ud75c\u4ad4\uf910\ueb9d\u396d\u30b0\ueac0\uabe1\ua70e\u9a85\uc68e\ubd28\ue8f5\u5225\uc38c\ubb34\ue1fd\u9ad9\ud2b1\u331c\u7ae8\u09d7\u9cc4\ueb53\ueb92\ube43\ub2a5\u324b\u1fb8", 59507));

        //if we cannot find that menu we create it then add menu item for it
        if (companyNode == null)
        {
            // The parent node has no controller or action, so it serves only as a grouping
            // heading. The same b.a value is used for its Title and SystemName.
            companyNode = new SiteMapNode()
            {
                Title = global::b.a("\u4979\u3568\ub560\u6b78\u2978\u98f0\u01d0\ub4ed\u69d8\u29ce\u90b7\u6881\ubd3b\u66e5\ud973\ue5c2\u44df\u0f5e\uc036\u353f\ub035\ue925\u9d27\ub62e\u5a50\ueea3\uc1d1\u4b5f\uc37d\u09c1\ub55d\u84a4\uad97\u881d\u5df0\u46d5\u546d\uc2a4", 62335),
                ControllerName = "",
                ActionName = "",
                Visible = true,
                RouteValues = new()
                {
                    { global::b.a("\u121f\u5c96\ub4ef\ue4f9\u8a39\u5b8d\uaa61\ufcf3", 60820), null }
                },
                SystemName = global::b.a("\u4979\u3568\ub560\u6b78\u2978\u98f0\u01d0\ub4ed\u69d8\u29ce\u90b7\u6881\ubd3b\u66e5\ud973\ue5c2\u44df\u0f5e\uc036\u353f\ub035\ue925\u9d27\ub62e\u5a50\ueea3\uc1d1\u4b5f\uc37d\u09c1\ub55d\u84a4\uad97\u881d\u5df0\u46d5\u546d\uc2a4", 62335),
                IconClass = global::b.a("", 63537)
            };

            // Adding the new node to the root means a later lookup by the same SystemName finds it
            // instead of creating another one.
            rootNode.ChildNodes.Add(companyNode);
        }

        // The title comes from a locale resource, so the menu text follows the admin's working
        // language.
        var pluginNode = new SiteMapNode
        {
            Title = await _localizationService.GetResourceAsync(global::b.a("\u6790\u3670\ub535\u6c37\u2977\u905f\u01d4", 57540)),
            ControllerName = "",
            ActionName = "",
            Visible = true,
            RouteValues = new()
            {
                { global::b.a("\u121f\u5c96\ub4ef\ue4f9\u8a39\u5b8d\uaa61\ufcf3", 60820), null }
            },
            SystemName = global::b.a("\u7829\u8f0f\ua0ed\ufbaf\u3f89\u48d7\u26eb\u49c3\u3de4\u38ee\uc657\u7dd1\u374d\uf4fa\uc8fe\u74d2\u5a0d\ue420\uf50e\u4ad2\u6110\ucfa5\ub9d6\u0e83\ucd7f\u951c\uef84\u9f6b\ud27f\ud33d\ua5c5\u6100\ud390\uc528\u5dfe\uef36\u4763\u1e99\u766c\u06ed\ud9fd", 62517),
            IconClass = global::b.a("\u6720\u5573\u70e8\u06a4\uf088", 57803)
        };

        companyNode.ChildNodes.Add(pluginNode);

        // Sorting runs after the add so that the new node takes its place by title among its
        // siblings. The result is assigned as a new list.
        companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();

        // Unlike the parent nodes, this child links through Url instead of a controller and
        // action, so the route values play no part in where it points.
        var settingsNode = new SiteMapNode()
        {
            Title = await _localizationService.GetResourceAsync(global::b.a("\u6270\u3070\ub474\u6b5c\u2a52\u909f", 60293)),
            ControllerName = "",
            ActionName = "",
            Url = global::b.a("\u6039\u3076\ub638\u6c6f\u2a7b\u909e\u01d0\ub4ec\u69a6\u29f8\u9099\u6831\ubd34\u66e5\ud930\ue599\u4487\u0fc6\uc02f\u3527\ub132", 57854),
            Visible = true,
            RouteValues = new()
            {
                { global::b.a("\u121f\u5c96\ub4ef\ue4f9\u8a39\u5b8d\uaa61\ufcf3", 60820), null }
            },
            SystemName = global::b.a("\u780d\u8f5a\ua01e", 63638),
            IconClass = global::b.a("\u4a08\u34c6\ua5d0\u57ed", 60484)
        };

        // The settings node is added first, then the log node, then the backup node. This order is
        // the order of children under the plugin node.
        pluginNode.ChildNodes.Add(settingsNode);

        var logNode = new SiteMapNode()
        {
            Title = await _localizationService.GetResourceAsync(global::b.a("\u6d73\u35a2\ub6f7\u6b6a\u2970\u909b\u01fd", 57899)),
            ControllerName = "",
            ActionName = "",
            Url = global::b.a("", 58857),
            Visible = true,
            RouteValues = new()
            {
                { global::b.a("\u121f\u5c96\ub4ef\ue4f9\u8a39\u5b8d\uaa61\ufcf3", 60820), null }
            },
            SystemName = global::b.a("\u6b3f\u370d\ub66b\u6d68\u297b\u9084\u014c\ub423\u696f\u2988\u90b1\u6870\u56a5", 57690),
            IconClass = global::b.a("\u4a09\u34c6\ua5d0\u57ed", 60484)
        };

        pluginNode.ChildNodes.Add(logNode);

        // The backup and delete entry links through Url in the same way as the settings node.
        var backupAndDeleteNode = new SiteMapNode()
        {
            Title = await _localizationService.GetResourceAsync(global::b.a("\u6b5e\u370e\ub65c\u6b46\u295c\u90a0\u0160", 61523)),
            ControllerName = "",
            ActionName = "",
            Url = global::b.a("\u4178\u3443\ub6c6\u6d7f\u2970\u90bd\u0158\ub4f5\u6981\u2993\u9095\u6b81\u5710\ufa3c\uceed\ube18\ue97c\u133e\ua5c8\u7ff2\u7a95\u9f9f\ubaea\u8853\ue7ca\uea35\ue763\uebb0", 58231),
            Visible = true,
            RouteValues = new()
            {
                { global::b.a("\u121f\u5c96\ub4ef\ue4f9\u8a39\u5b8d\uaa61\ufcf3", 60820), null }
            },
            SystemName = global::b.a("\u7e40\u6d1f", 57900),
            IconClass = global::b.a("\u4a09\u34c6\ua5d0\u57ed", 60484)
        };

        pluginNode.ChildNodes.Add(backupAndDeleteNode);
    }

    /// <summary>
    /// Saves the default settings, installs locale resources, activates the widget, creates three
    /// message templates and a scheduled task, and only then calls the base install.
    /// </summary>
    public override async Task InstallAsync()
    {
        var settingService = EngineContext.Current.Resolve<ISettingService>();
        // Version starts at 100 so that UpdateAsync's check for versions below 200 applies its
        // migration to installs made with these defaults.
        var productRewardsSettings = new ProductRewardsSettings
        {
            Enabled = true,
            SerialNumber = "",
            showDebugInfo = false,
            Version = 100,
            SolicitationMessage = global::b.a("\u47a4\u680b\u70bd\uc4d0\u0b0d\u9e43\ube5b\ub006\u0367\u322a\ueb78\u7658\ubd9e\ua6de\ue535\udbb8\uafcb\ufd8a\ud178\ud44c\ud826\ud8d7\u43cd\ue019\u3091\ub268\u0b02\u08b9\u06e3\u0eed\u43ee", 59657),
            SolicitationMessagePopUp = global::b.a("\u65ec\u63e6\ud5ef\ub1b3\u23b1\ub383\ub9ff\u84d6\u06ed\u7d1e\u0de7\u91cf\uef2f\ud7dc\ua9a0\u6f89\u473c\ue97a\uafed\uae40\ud70f\uddf8\ueb16\ud97c\u2a9b\u4fc3\u7f54\ua792\u3173\ua729\u28a3", 61174),
            EnablePopUpPageMessage = true,
            MessageForEmailAFriendPage = global::b.a("\ua4c7\u6813\ud5c6\ub006\u230e\ub3b1\ub936\u847e\u06cc\u7d3e\u0de6\u9315\uefee\ud7fa\ua99c\u6fcc\u470b\ueae2\uafd0\uaebc\ud72e\uddf1\uebc9\ud989\u2add\u3f98\u7f03\ua7c1\u316e\ua715\u2896", 63501),
            EnablePopUpPageMessageReferral = true,
            MessageForPopUpPageForReferral = global::b.a("\ua4cc\u9224\u63e9\ube3b\uff2a\u9ee4\ue914\ua96e\u2f35\u5a9f\ud04f\u5d92\u5e31\u4766\u49f7\u4aac\u085d\ubbb7\u342e\u34e8\u6ffc\u82c0\u9305\uc78a\u3eab\ud72e\uddf3\uebc4\ud989\u2add\u3f98\u7f03\ua7c1\u316e\ua715\u2896", 63077),
            WidgetZones = "lefipanel_beforepricebox,customerinfobage_address_bottom_azz,customer_details_blockk,price_breakdowwn_blockk,product_shipping_delivery_control,cart_contentt,customer_accountt,customerrinfoobage_current_order_totall",
            TimeExpiredForCookiePopUpPage = 1825
        };

        // Writes each property of the defaults as a stored setting, replacing any values already
        // saved for this settings type.
        await settingService.SaveSettingAsync(productRewardsSettings);

        await InstallLocaleResources.InstallAsync();

        //widget
        var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
        // The check keeps the system name from being added twice when the plugin is reinstalled
        // while still listed as active.
        if (!widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
        {
            widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
            await settingService.SaveSettingAsync(widgetSettings);
        }

        var emailAccountSettings = EngineContext.Current.Resolve<EmailAccountSettings>();
        var messageTemplateService = EngineContext.Current.Resolve<IMessageTemplateService>();

        // Looks the template up by name with store id 0. A new one is inserted only when none
        // exists, so a template edited before a reinstall is kept.
        var messageTemplate = (await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplateAddPoints.SystemName, 0)).FirstOrDefault();
        if (messageTemplate == null)
        {
            // New templates are active, apply to all stores, and send from the store's default
            // email account.
            messageTemplate = new MessageTemplate
            {
                Name = MessageTemplateAddPoints.SystemName,
                IsActive = true,
                LimitedToStores = false,
                Subject = MessageTemplateAddPoints.Subject,
                Body = MessageTemplateAddPoints.Body,
                EmailAccountId = emailAccountSettings.DefaultEmailAccountId,
            };

            await messageTemplateService.InsertMessageTemplateAsync(messageTemplate);
        }

        // Uses the same lookup-then-insert pattern as above, for the points removal template.
        messageTemplate = (await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplateRemovePoints.SystemName, 0)).FirstOrDefault();
        if (messageTemplate == null)
        {
            messageTemplate = new MessageTemplate
            {
                Name = MessageTemplateRemovePoints.SystemName,
                IsActive = true,
                LimitedToStores = false,
                Subject = MessageTemplateRemovePoints.Subject,
                Body = MessageTemplateRemovePoints.Body,
                EmailAccountId = emailAccountSettings.DefaultEmailAccountId,
            };

            await messageTemplateService.InsertMessageTemplateAsync(messageTemplate);
        }

        // Uses the same pattern again, for the referral message template.
        messageTemplate = (await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplateReferralMessage.SystemName, 0)).FirstOrDefault();
        if (messageTemplate == null)
        {
            messageTemplate = new MessageTemplate
            {
                Name = MessageTemplateReferralMessage.SystemName,
                IsActive = true,
                LimitedToStores = false,
                Subject = MessageTemplateReferralMessage.Subject,
                Body = MessageTemplateReferralMessage.Body,
                EmailAccountId = emailAccountSettings.DefaultEmailAccountId,
            };

            await messageTemplateService.InsertMessageTemplateAsync(messageTemplate);
        }

        var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();
        // The task is created only if no task of its type is registered yet. Its interval of 43200
        // seconds runs it every 12 hours, and StopOnError false keeps it scheduled after a failed
        // run.
        if (await scheduleTaskService.GetTaskByTypeAsync(global::b.a("\ube23\ube06\u24ff\u8469\u087f\uc5db\ub5ed\u3f7a\u9ff2\ue351\u2bdc\u9bc0", 58774)) == null)
        {
            await scheduleTaskService.InsertTaskAsync(new ScheduleTask
            {
                Name = global::b.a("\ube16\ubd1f\u24e0\u8442\u0845\uc5aa\ub5da\u3f70\u9fff\ue351\u2be9\u9bfc\u7eb3\u0cbf\uee57\uec5d\u0b00\u2d99\u0386\ua6ec\ub3a4\uec19", 60387),
                Seconds = 43200,
                Type = global::b.a("\ube16\ubd1f\u24e0\u8442\u0845\uc5aa\ub5da\u3f70\u9fff\ue351\u2be9\u9bfc\u7eb3\u0cbf\uee57\uec5d\u0b00\u2d99\u0386\ua6ec\ub3a4\uec19", 58774),
                Enabled = true,
                StopOnError = false
            });
        }

        // The base install is called last, after all the plugin-specific setup steps have
        // finished.
        await base.InstallAsync();
    }

    /// <summary>
    /// Removes locale resources, the scheduled task, the widget activation, all
    /// ProductRewardsSettings values and the three message templates, then calls the base
    /// uninstall.
    /// </summary>
    public override async Task UninstallAsync()
    {
        // Removes the locale resources selected by the value from b.a.
        await InstallLocaleResources.UnInstallAsync(global::b.a("\u4bb2\u3562\uf9ef\ua90d\u77d1\uecc1\uf462\u7791\u5d4f\u94bf\ud3a2\ude33\udcee\u7e32\u4fe9\ua2c6\u72a3\u77ab\ua46c\uca74\ud4b3\uf6d2\u00c3\u7251\u9045\uef53\u37dd\ud39f\ubc93\ud4c5\ub048\ufde7\u2050\u33cd\u405c\u37ae\uff56\u746c\u93e3\u63bc\ufef1\ub7ab\u33cf\ua52e", 59473));

        var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();
        var scheduleTask = await scheduleTaskService.GetTaskByTypeAsync(global::b.a("\u3e1b\u97ae\uc83c\u5b47\u1ff4\ub41e\uf4bf\xab\uf13e\ue15a\ue5c5\u8735\uda3a\u2272\u8ae7\u9391", 63445));
        // The delete runs only when a task of that type exists, so uninstalling twice does not
        // fail here.
        if (scheduleTask != null)
        {
            await scheduleTaskService.DeleteTaskAsync(scheduleTask);
        }

        var settingService = EngineContext.Current.Resolve<ISettingService>();

        var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();

        // Removing a name that is not in the list leaves the list unchanged. The widget settings
        // are still saved afterwards.
        widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
        settingService.SaveSetting(widgetSettings);

        // Deletes every stored setting of this settings type, including Version, so a later
        // install starts again from the defaults.
        await settingService.DeleteSettingAsync<ProductRewardsSettings>();

        var messageTemplateService = EngineContext.Current.Resolve<IMessageTemplateService>();

        // Each template is looked up with store id 0 and deleted only if found, which mirrors the
        // lookup used during install.
        var messageTemplate = (await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplateAddPoints.SystemName, 0)).FirstOrDefault();
        if (messageTemplate != null)
        {
            await messageTemplateService.DeleteMessageTemplateAsync(messageTemplate);
        }

        messageTemplate = (await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplateRemovePoints.SystemName, 0)).FirstOrDefault();
        if (messageTemplate != null)
        {
            await messageTemplateService.DeleteMessageTemplateAsync(messageTemplate);
        }

        messageTemplate = (await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplateReferralMessage.SystemName, 0)).FirstOrDefault();
        if (messageTemplate != null)
        {
            await messageTemplateService.DeleteMessageTemplateAsync(messageTemplate);
        }

        await base.UninstallAsync();
    }

    /// <summary>
    /// Runs a one-time migration when the stored Version is below 200. The new version is saved
    /// only after the scheduled task has been replaced, so a failure before that point leaves
    /// Version unchanged and the next update repeats the migration.
    /// </summary>
    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        var settingService = EngineContext.Current.Resolve<ISettingService>();
        var productRewardsSettings = EngineContext.Current.Resolve<ProductRewardsSettings>();

        if (productRewardsSettings.Version < 200)
        {
            productRewardsSettings.Version = 200;

            var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();
            // Deletes the task of the earlier type if it is present.
            var scheduleTask = await scheduleTaskService.GetTaskByTypeAsync(global::b.a("\u394b\u99a2\ucb6c\u5c3a\u1cd3\ube07\uf639\u4843\ud750\uaac7\u876f", 59487));
            if (scheduleTask != null)
            {
                await scheduleTaskService.DeleteTaskAsync(scheduleTask);
            }

            // Inserts the task of the new type only if it is missing. This makes a repeated
            // migration harmless, and the task runs every 12 hours.
            scheduleTask = await scheduleTaskService.GetTaskByTypeAsync(global::b.a("\u394b\u99a2\ucb6c\u5c3a\u1cd3\ube07\uf639\u4843\ud76c\uaad9\u8e74", 60101));
            if (scheduleTask == null)
            {
                scheduleTask = new ScheduleTask
                {
                    Name = global::b.a("\u394b\u99a2\ucb6c\u5c3a\u1cc8\ube07\uf624\u4817\ud760\uaaf6\u8e74", 57939),
                    Seconds = 43200,
                    Type = global::b.a("\u394b\u99a2\ucb6c\u5c3a\u1cd3\ube07\uf639\u4843\ud76c\uaad9\u8e74", 60101),
                    Enabled = true,
                    StopOnError = false
                };

                await scheduleTaskService.InsertTaskAsync(scheduleTask);
            }

            // Persisting Version 200 stops this block from running on later updates.
            settingService.SaveSetting(productRewardsSettings);
        }
    }

    #endregion
}
