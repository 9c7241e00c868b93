/*
 * Tests the plug-in's admin pages end to end over HTTP. HostFixture supplies clients that act as
 * the admin, a plain customer or no one, and each test checks both the returned HTML or DataTables
 * JSON and the rows left in the database. Grid actions are posted as forms and read back through
 * their JSON "data" array, while fixture.Run gives direct access to services for loading settings,
 * publishing events and cleaning up. The xUnit "host" collection shares one fixture across these
 * tests and does not run them in parallel. For that reason, each test that changes plug-in
 * settings calls UseSettingsAsync with no change at the end, so later tests do not inherit its
 * values.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ProductRewards;
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Xunit;
using static ProductRewards.Tests.HostFixture;

namespace ProductRewards.Tests;

/// <summary>The admin pages and their grids</summary>
[Collection("host")]
public class AdminTests(HostFixture fixture)
{
    private const string Configure = "/Admin/ProductRewardsSettings/Configure";
    /// <summary>
    /// The trailing slash lets an action name be appended directly, as in Admin + "List".
    /// </summary>
    private const string Admin = "/Admin/ProductRewardsAdmin/";

    /// <summary>
    /// The first regex finds the input tag whose name attribute equals the escaped name exactly,
    /// and the second reads that tag's value attribute in whichever order the two appear. For
    /// example, &lt;input value="7" name="Points"&gt; gives "7". If either match fails,
    /// Groups[1].Value is an empty string.
    /// </summary>
    private static string InputValue(string html, string name) =>
        Regex.Match(Regex.Match(html, $"<input[^>]*name=\"{Regex.Escape(name)}\"[^>]*>").Value, "value=\"([^\"]*)\"").Groups[1].Value;

    private static JsonElement[] Rows(JsonElement grid) => grid.GetProperty("data").EnumerateArray().ToArray();

    /// <summary>
    /// Store id 0 loads the shared settings. A store id loads that store's overrides on top of the
    /// shared values, which is how nopCommerce's LoadSetting falls back.
    /// </summary>
    private Task<ProductRewardsSettings> SettingsAsync(int storeId = 0) =>
        fixture.Run(sp => Task.FromResult(sp.GetRequiredService<ISettingService>().LoadSetting<ProductRewardsSettings>(storeId)));

    private async Task<JsonElement> GridAsync(string action, params (string, object)[] fields) =>
        await JsonAsync(await fixture.Client(AdminId).PostAsync(Admin + action, Form(fields)));

    [Fact]
    public async Task Configure_shows_the_settings_zones_discounts_templates_and_licence_notice()
    {
        await fixture.UseSettingsAsync(settings => settings.Points = 7);

        var html = await fixture.Client(AdminId).GetStringAsync(Configure);

        Assert.Equal("7", InputValue(html, "Points"));
        // The first locale row must belong to language 1, the language whose localized message the
        // post test saves.
        Assert.Equal("1", InputValue(html, "Locales[0].LanguageId"));
        Assert.Contains("value=\"homepage_top_menu\"", html);
        Assert.Contains(">Referral thanks</option>", html);
        // Each [1-9]\d* requires a positive id with no leading zero, so the page must list three
        // configured message templates.
        Assert.Matches(@"Message templates: [1-9]\d*, [1-9]\d*, [1-9]\d*", html);
        Assert.Contains("<div class=\"notice error\">The plug-in is not registered.</div>", html);
        // A client with no customer is challenged by the admin filter, and this client is expected
        // to receive that challenge as a redirect.
        Assert.Equal(HttpStatusCode.Redirect, (await fixture.Client().GetAsync(Configure)).StatusCode);
        await fixture.UseSettingsAsync();
    }

    [Fact]
    public async Task Configure_post_clamps_and_saves_the_settings_locales_and_zones()
    {
        await fixture.UseSettingsAsync();
        var admin = fixture.Client(AdminId);
        // The test reads the value of the "Skip discount" option and posts it back unchanged. The
        // saved DiscountID below shows that this option stands for 0.
        var skipDiscount = Regex.Match(await admin.GetStringAsync(Configure), "<option[^>]*value=\"([^\"]*)\">Skip discount</option>").Groups[1].Value;

        var response = await admin.PostAsync(Configure, Form(("Enabled", true), ("Points", -5), ("TimeExpiredForCookiePopUpPage", 0),
            ("DiscountID", skipDiscount), ("CheckedWidgetZones", "homepage_top_menu"), ("CheckedWidgetZones", "cart_contentt"),
            ("SerialNumber", "  KEY-1  "), ("SolicitationMessage", "Refer a friend"),
            ("Locales[0].LanguageId", 1), ("Locales[0].SolicitationMessage", "Refer a friend, in English")));

        Assert.Contains("<div class=\"notice success\">The settings have been saved.</div>", await response.Content.ReadAsStringAsync());
        var settings = await SettingsAsync();
        // Points of -5 must come back as 0 and a cookie time of 0 as 1825, while the success
        // notice still shows. Out-of-range values are therefore replaced on save, not rejected.
        Assert.Equal((true, 0, 1825, 0), (settings.Enabled, settings.Points, settings.TimeExpiredForCookiePopUpPage, settings.DiscountID));
        // Each checked zone is stored followed by a comma, even "cart_contentt", which no zone
        // constant defines. The serial number is trimmed of its surrounding spaces.
        Assert.Equal(("homepage_top_menu,cart_contentt,", "KEY-1", "Refer a friend"), (settings.WidgetZones, settings.SerialNumber, settings.SolicitationMessage));
        // With returnDefaultValue and ensureTwoPublishedLanguages both false, only a value
        // actually stored for language 1 and store 0 can pass this check.
        var localized = await fixture.Run(sp => sp.GetRequiredService<ILocalizationService>()
            .GetLocalizedSettingAsync(settings, x => x.SolicitationMessage, 1, 0, false, false));
        Assert.Equal("Refer a friend, in English", localized);
        await fixture.UseSettingsAsync();
    }

    [Fact]
    public async Task Configure_post_in_a_store_scope_saves_only_the_overridden_settings_for_that_store()
    {
        var store = await fixture.InsertAsync(new Store { Name = "Second store", Url = "http://second.test/" });
        try
        {
            // The cookie puts the admin pages in the new store's scope, which makes Configure
            // render the per-setting override check boxes.
            var admin = fixture.Client(AdminId, $"Nop.StoreScope={store.Id}");
            Assert.Contains("name=\"Points_OverrideForStore\"", await admin.GetStringAsync(Configure));

            // Enabled is posted as false but without Enabled_OverrideForStore, so it must not be
            // saved for the store. Only Points, whose override box is set, is stored.
            await admin.PostAsync(Configure, Form(("Enabled", false), ("Points", 9), ("Points_OverrideForStore", true), ("TimeExpiredForCookiePopUpPage", 3)));

            var storeSettings = await SettingsAsync(store.Id);
            // Enabled reads true because the store has no Enabled row of its own and loading falls
            // back to the shared value.
            Assert.Equal((9, true), (storeSettings.Points, storeSettings.Enabled));
            Assert.Equal(0, (await SettingsAsync()).Points);
            // Exactly one row may exist for the store, the overridden Points.
            Assert.Single(await fixture.WhereAsync<Setting>(setting => setting.StoreId == store.Id));
        }
        finally
        {
            // Deletes the store's setting rows before the store itself, so later tests see only
            // the original store whether or not the assertions passed.
            await fixture.Run(async sp =>
            {
                foreach (var setting in await fixture.WhereAsync<Setting>(setting => setting.StoreId == store.Id))
                    await sp.GetRequiredService<IRepository<Setting>>().DeleteAsync(setting);
                await sp.GetRequiredService<IRepository<Store>>().DeleteAsync(store);
            });
            await fixture.UseSettingsAsync();
        }
    }

    [Fact]
    public async Task Debug_log_is_downloaded_while_written_and_cleared()
    {
        var admin = fixture.Client(AdminId);
        // Starts from no log file. File.Delete does nothing when the file is absent.
        File.Delete(await fixture.Run(sp => Task.FromResult(sp.GetRequiredService<INopFileProvider>().MapPath("~/App_Data/ZENDATRALog.txt"))));
        await fixture.UseSettingsAsync(settings => settings.showDebugInfo = true);
        // With debugging on but no log file yet, GetLogFile redirects back to Configure with the
        // plug-in name in the query.
        Assert.EndsWith(Configure + "?pluginFriendlyName=ZENDATRA.Loyalty.Vkontakte", (await admin.GetAsync("/Admin/ProductRewardsSettings/GetLogFile")).Headers.Location.ToString());

        await fixture.UseSettingsAsync(settings => { settings.showDebugInfo = true; settings.Points = 5; });
        var order = await fixture.OrderAsync(CustomerId, NewEmail(), OrderStatus.Pending, 1);
        // Publishing OrderPaidEvent for a pending order, with Points set and debugging on, must
        // write an entry to the log file.
        await fixture.Run(sp => sp.GetRequiredService<IEventPublisher>().PublishAsync(new OrderPaidEvent(order)));

        Assert.Contains($"OrderPaidEvent- Order: {order.Id}", await admin.GetStringAsync("/Admin/ProductRewardsSettings/GetLogFile"));
        Assert.Equal(Configure, (await admin.GetAsync("/Admin/ProductRewardsSettings/ClearLogFile")).Headers.Location.ToString());
        // After ClearLogFile, GetLogFile gives an empty body rather than the redirect seen above,
        // so the file is emptied, not removed.
        Assert.Empty(await admin.GetStringAsync("/Admin/ProductRewardsSettings/GetLogFile"));
        await fixture.UseSettingsAsync();
    }

    [Fact]
    public async Task Referral_list_filters_pages_and_deletes_with_an_activity_entry()
    {
        var product = await fixture.InsertAsync(new Product { Name = "Listed lamp", Published = true });
        var referrer = await fixture.InsertAsync(new Customer { Email = NewEmail(), IsRegistered = true });
        // Three rewards are created: an old one of the referrer dated ten days back, a paid one of
        // the same referrer, and a paid one of a different referrer. The filters below each select
        // a different subset of them.
        var old = await fixture.RewardAsync(referrer.Id, product.Id, NewEmail(), createdOnUtc: DateTime.UtcNow.AddDays(-10));
        var paid = await fixture.RewardAsync(referrer.Id, product.Id, NewEmail(), ProductRewardStatus.Paid);
        await fixture.RewardAsync(CustomerId, product.Id, NewEmail(), ProductRewardStatus.Paid);

        // Status 20 must select Paid, and store 1 is the store named "Example store", so only the
        // paid reward of this referrer matches.
        var byReferrerAndStatus = Rows(await GridAsync("List", ("SearchProductId", product.Id), ("SearchReferrerEmail", referrer.Email), ("SearchStatusId", 20), ("SearchStoreId", 1)));
        // The start date two days back drops the old reward, leaving the two paid ones. A length
        // of 1 must still report recordsTotal 2 while returning one row.
        var recentPage = await GridAsync("List", ("SearchProductId", product.Id), ("SearchStartDate", DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd")), ("length", 1));
        // The e-mail is sent upper-cased, so the referral e-mail filter must ignore case.
        var byReferralEmail = Rows(await GridAsync("List", ("SearchReferralEmail", old.ReferralEmail.ToUpperInvariant())));

        var row = Assert.Single(byReferrerAndStatus);
        Assert.Equal((paid.Id, "Listed lamp", referrer.Email, "Paid", "Example store"), (row.GetProperty("id").GetInt32(), row.GetProperty("productName").GetString(),
            row.GetProperty("customerName").GetString(), row.GetProperty("productRewardStatus").GetString(), row.GetProperty("storeName").GetString()));
        Assert.Equal((2, 1), (recentPage.GetProperty("recordsTotal").GetInt32(), Rows(recentPage).Length));
        Assert.Equal(old.Id, Assert.Single(byReferralEmail).GetProperty("id").GetInt32());

        await fixture.Client(AdminId).PostAsync(Admin + "Delete", Form(("id", old.Id)));

        Assert.Empty(await fixture.WhereAsync<ProductReward>(reward => reward.Id == old.Id));
        var activity = Assert.Single(await fixture.WhereAsync<ActivityLog>(log => log.EntityName == nameof(ProductReward) && log.EntityId == old.Id));
        Assert.Equal(($"Deleted a referral (ID = {old.Id})", AdminId), (activity.Comment, activity.CustomerId));
        // A plain customer is turned away from the admin grid with a redirect.
        Assert.Equal(HttpStatusCode.Redirect, (await fixture.Client(CustomerId).PostAsync(Admin + "List", Form())).StatusCode);
    }

    [Fact]
    public async Task Particular_products_are_added_once_listed_by_store_and_deleted()
    {
        // A fresh GUID in the names lets the popup search return only the two products made here.
        var name = Guid.NewGuid().ToString("N");
        var first = await fixture.InsertAsync(new Product { Name = name + " one", Published = true });
        var second = await fixture.InsertAsync(new Product { Name = name + " two", Published = true });
        var admin = fixture.Client(AdminId);

        var found = Rows(await GridAsync("ProductAddPopupList", ("SearchProductName", name)));
        // The "save" field is the submit button the action requires. Saving the first product a
        // second time below must not add a duplicate row.
        var saved = await admin.PostAsync(Admin + "ProductAddPopup", Form(("save", "save"), ("SelectedProductIds", first.Id), ("SelectedProductIds", second.Id)));
        await admin.PostAsync(Admin + "ProductAddPopup", Form(("save", "save"), ("SelectedProductIds", first.Id)));

        Assert.Equal(new[] { first.Id, second.Id }, found.Select(row => row.GetProperty("id").GetInt32()));
        Assert.Contains("The products have been added.", await saved.Content.ReadAsStringAsync());
        var rows = await fixture.WhereAsync<ParticularProduct>(p => p.ProductId == first.Id || p.ProductId == second.Id);
        Assert.Equal(new[] { first.Id, second.Id }, rows.Select(p => p.ProductId));
        Assert.Contains(Rows(await GridAsync("ParticularProductList", ("length", 100))), row => row.GetProperty("productName").GetString() == name + " one");
        // Products added through the popup must not be listed under store 1.
        Assert.DoesNotContain(Rows(await GridAsync("ParticularProductList", ("SearchStoreId", 1))), row => row.GetProperty("productName").GetString().StartsWith(name));
        Assert.Contains("name=\"SearchProductName\"", await admin.GetStringAsync(Admin + "ProductAddPopup"));
        Assert.Contains("data-url=\"/Admin/ProductRewardsAdmin/ParticularProductList\"", await admin.GetStringAsync(Admin + "ParticularProductList"));

        // rows[0] is the first product's row, since the rows were asserted in that order above.
        await admin.PostAsync(Admin + "ParticularProductDelete", Form(("id", rows[0].Id)));

        Assert.Equal(second.Id, Assert.Single(await fixture.WhereAsync<ParticularProduct>(p => p.ProductId == first.Id || p.ProductId == second.Id)).ProductId);
        Assert.Single(await fixture.WhereAsync<ActivityLog>(log => log.EntityName == nameof(ParticularProduct) && log.EntityId == rows[0].Id));
    }

    [Fact]
    public async Task Product_and_customer_tabs_list_their_own_referrals()
    {
        var product = await fixture.InsertAsync(new Product { Name = "Tabbed tray", Published = true });
        var customer = await fixture.InsertAsync(new Customer { Email = NewEmail(), IsRegistered = true });
        var ofBoth = await fixture.RewardAsync(customer.Id, product.Id, NewEmail());
        // Product 1 is a product other than the new one, so this reward belongs only to the
        // customer's tab.
        var ofCustomer = await fixture.RewardAsync(customer.Id, 1, NewEmail());
        var ofProduct = await fixture.RewardAsync(CustomerId, product.Id, NewEmail());

        var productRows = Rows(await GridAsync("AdminTabStripContentList", ("EntityGroup", "Product"), ("EntityId", product.Id)));
        var customerRows = Rows(await GridAsync("AdminTabStripContentList", ("EntityGroup", "Customer"), ("EntityId", customer.Id)));

        // In both tabs the reward created later is listed first, and the reward of the other
        // customer or product must not appear.
        Assert.Equal(new[] { ofProduct.Id, ofBoth.Id }, productRows.Select(row => row.GetProperty("id").GetInt32()));
        Assert.Equal(new[] { ofCustomer.Id, ofBoth.Id }, customerRows.Select(row => row.GetProperty("id").GetInt32()));
        Assert.Contains($"id=\"referrals-of-Product-{product.Id}\"", await fixture.Client(AdminId).GetStringAsync($"{Admin}AdminTabStripContent?entitygroup=Product&entityid={product.Id}"));
        // The widget zones of the customer and product admin pages must render the same tab
        // container as the AdminTabStripContent action.
        Assert.Contains($"id=\"referrals-of-Customer-{customer.Id}\"", await fixture.Client(AdminId).GetStringAsync($"/widgets/admin_customer_details_block?id={customer.Id}"));
        Assert.Contains($"id=\"referrals-of-Product-{product.Id}\"", await fixture.Client(AdminId).GetStringAsync($"/widgets/admin_product_details_block?id={product.Id}"));
    }
}
