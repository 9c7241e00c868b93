/*
 * Calls what the host calls on the plug-in: installation, uninstallation, update, its schema
 * migration, the admin menu, the widget zone and component lookup, the system warning consumer and
 * the admin settings pages. Each test acts through the shared host, then checks settings, schedule
 * tasks, message templates, table definitions or returned values. Tests that uninstall or change
 * settings reinstall or restore the installed settings afterwards, since every later test uses the
 * same database.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LinqToDB;
using LinqToDB.Data;
using MelveVo.Plugin.Referral.ProductRewards;
using MelveVo.Plugin.Referral.ProductRewards.Components;
using MelveVo.Plugin.Referral.ProductRewards.Components.Admin;
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using MelveVo.Plugin.Referral.ProductRewards.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Events;
using Nop.Data.Migrations;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;
using Xunit;
using static ProductRewards.Tests.HostFixture;

namespace ProductRewards.Tests;

/// <summary>What the host calls on the plug-in class and its consumers</summary>
[Collection("host")]
public class PluginTests(HostFixture fixture)
{
    /// <summary>
    /// System names of the three message templates that installation creates and uninstallation
    /// removes.
    /// </summary>
    private static readonly string[] TemplateNames =
        { MessageTemplateAddPoints.SystemName, MessageTemplateRemovePoints.SystemName, MessageTemplateReferralMessage.SystemName };

    /// <summary>
    /// Resolves whatever IWidgetPlugin the container holds, which these tests take to be the
    /// plug-in; the array lets Assert.Equal compare order as well as content.
    /// </summary>
    private Task<string[]> ZonesAsync() => fixture.Run(async sp => (await sp.GetRequiredService<IWidgetPlugin>().GetWidgetZonesAsync()).ToArray());

    [Fact]
    public async Task Install_saves_settings_resources_widget_templates_and_task_once()
    {
        Assert.Equal(100, fixture.Installed.Version);
        Assert.Equal(1825, fixture.Installed.TimeExpiredForCookiePopUpPage);
        Assert.True(fixture.Installed.Enabled);
        // Installation registers a schedule task running every 43200 seconds, that is every 12
        // hours.
        Assert.NotEmpty(await fixture.WhereAsync<ScheduleTask>(task => task.Seconds == 43200));

        await fixture.Run(async sp =>
        {
            Assert.Equal("The plug-in is not registered.", await sp.GetRequiredService<ILocalizationService>().GetResourceAsync("Dlg.Loyalty.isNotRegistered"));
            Assert.Contains("MelveVo.Plugin.Referral.ProductRewards", sp.GetRequiredService<ISettingService>().LoadSetting<WidgetSettings>().ActiveWidgetSystemNames);
            // A second install on top of the one at startup; the template checks below show it
            // adds no duplicates.
            await sp.GetRequiredService<ProductRewardsPlugin>().InstallAsync();
        });

        foreach (var name in TemplateNames)
            Assert.Single(await fixture.WhereAsync<MessageTemplate>(template => template.Name == name));
        // Restores the baseline settings for the tests that follow.
        await fixture.UseSettingsAsync();
    }

    [Fact]
    public async Task SchemaMigration_drops_and_makes_the_tables_with_the_builders_columns()
    {
        // A row in the reward table before the migration lets the test see whether the table is
        // dropped.
        await fixture.RewardAsync(CustomerId, 1, NewEmail());

        var sql = await fixture.Run(sp =>
        {
            // Runs the plug-in assembly's migrations as an installation would, on top of the
            // schema already in place.
            sp.GetRequiredService<IMigrationManager>().ApplyUpMigrations(typeof(ProductRewardsPlugin).Assembly, MigrationProcessType.Installation);
            using var db = new DataConnection(sp.GetRequiredService<DataOptions>());
            // sqlite_master keeps each table's CREATE statement; ordering by name keeps which
            // statement lands at index 0 and which at 1 the same on every run.
            return Task.FromResult(db.Query<string>("select sql from sqlite_master where name like @name order by name",
                new DataParameter("name", "MelveVo_ProductReward%")).ToArray());
        });

        // The earlier row is gone, so the migration dropped and recreated the table.
        Assert.Empty(await fixture.WhereAsync<ProductReward>(reward => true));
        Assert.Contains("\"ReferralEmail\" TEXT NOT NULL", sql[0]);
        Assert.Contains("\"ProductRewardStatusId\" INTEGER NOT NULL", sql[0]);
        // The status enum is stored only through its integer Id column.
        Assert.DoesNotContain("\"ProductRewardStatus\" ", sql[0]);
        Assert.Contains("\"ProductId\" INTEGER NOT NULL, \"StoreId\" INTEGER NOT NULL", sql[1]);
    }

    [Fact]
    public async Task Uninstall_removes_the_widget_entry_settings_and_templates()
    {
        await fixture.Run(sp => sp.GetRequiredService<ProductRewardsPlugin>().UninstallAsync());
        try
        {
            // The plug-in's settings are stored under keys prefixed with the lowercased class name
            // and a dot.
            Assert.Empty(await fixture.WhereAsync<Setting>(setting => setting.Name.StartsWith("productrewardssettings.")));
            foreach (var name in TemplateNames)
                Assert.Empty(await fixture.WhereAsync<MessageTemplate>(template => template.Name == name));
            await fixture.Run(sp =>
            {
                Assert.DoesNotContain("MelveVo.Plugin.Referral.ProductRewards", sp.GetRequiredService<ISettingService>().LoadSetting<WidgetSettings>().ActiveWidgetSystemNames);
                return Task.CompletedTask;
            });
        }
        finally
        {
            // Reinstalling in finally keeps the shared host usable for later tests even when an
            // assertion fails.
            await fixture.Run(sp => sp.GetRequiredService<ProductRewardsPlugin>().InstallAsync());
            await fixture.UseSettingsAsync();
        }
    }

    [Fact]
    public async Task Update_below_version_200_sets_200_and_inserts_the_new_task_once()
    {
        await fixture.UseSettingsAsync(settings => settings.Version = 100);
        // Counts all schedule tasks, so the check below sees exactly one added.
        var tasks = (await fixture.WhereAsync<ScheduleTask>(task => true)).Count;

        // The second call finds the version already at 200 and inserts no further task.
        for (var i = 0; i < 2; i++)
            await fixture.Run(sp => sp.GetRequiredService<ProductRewardsPlugin>().UpdateAsync("1.00", "2.00"));

        Assert.Equal(tasks + 1, (await fixture.WhereAsync<ScheduleTask>(task => true)).Count);
        var version = await fixture.Run(sp => Task.FromResult(sp.GetRequiredService<ISettingService>().LoadSetting<ProductRewardsSettings>().Version));
        Assert.Equal(200, version);
        await fixture.UseSettingsAsync();
    }

    [Fact]
    public async Task Admin_menu_adds_the_company_node_with_the_plugin_node_and_its_three_children()
    {
        // An empty root, so every node below it comes from the plug-in.
        var root = new SiteMapNode();

        await fixture.Run(sp => sp.GetRequiredService<IAdminMenuPlugin>().ManageSiteMapAsync(root));

        var company = Assert.Single(root.ChildNodes);
        var plugin = Assert.Single(company.ChildNodes);
        Assert.Equal(3, plugin.ChildNodes.Count);
        Assert.All(plugin.ChildNodes, node => Assert.True(node.Visible));
    }

    [Fact]
    public async Task Widget_zones_follow_the_settings_and_pick_the_admin_or_public_component()
    {
        string[] admin = { AdminWidgetZones.ProductDetailsBlock, AdminWidgetZones.CustomerDetailsBlock };
        string[] sidebar = { "productsidebarbloks_classic", "productsidebarbloks_simple" };

        // Each UseSettingsAsync call starts again from the installed settings, so changes never
        // carry over between blocks. Disabled, only the two admin zones remain.
        await fixture.UseSettingsAsync(settings => settings.Enabled = false);
        Assert.Equal(admin, await ZonesAsync());

        await fixture.UseSettingsAsync(settings =>
        {
            settings.EnablePopUpPageMessageOnlyOnMainPage = true;
            settings.EnablePopUpPageMessageReferral = false;
            settings.WidgetZones = "cart_contentt,";
        });
        // The trailing comma adds no empty zone, and the sequence comparison checks the order:
        // admin zones, sidebar zones, the home-page zone, then the configured ones.
        Assert.Equal(admin.Concat(sidebar).Append("homepage_after_body_start").Append("cart_contentt"), await ZonesAsync());

        await fixture.UseSettingsAsync(settings =>
        {
            settings.EnablePopUpPageMessage = false;
            settings.SolicitationMessage = "";
        });
        // WidgetZones is back at its installed value here, so cart_contentt is no longer listed.
        Assert.Equal(admin.Concat(sidebar).Append("content_before"), await ZonesAsync());

        await fixture.Run(sp =>
        {
            var plugin = sp.GetRequiredService<IWidgetPlugin>();
            // An admin zone maps to the admin component, a configured public zone to the public
            // one.
            Assert.Equal(typeof(ProductRewardsAdminViewComponent), plugin.GetWidgetViewComponent(AdminWidgetZones.CustomerDetailsBlock));
            Assert.Equal(typeof(ProductRewardsViewComponent), plugin.GetWidgetViewComponent("cart_contentt"));
            return Task.CompletedTask;
        });
        await fixture.UseSettingsAsync();
    }

    [Fact]
    public async Task System_warnings_get_the_not_registered_warning()
    {
        var warnings = new SystemWarningCreatedEvent();

        // Consumers add their warnings to the published event object, which the test reads
        // afterwards.
        await fixture.Run(sp => sp.GetRequiredService<IEventPublisher>().PublishAsync(warnings));

        var warning = Assert.Single(warnings.SystemWarnings);
        Assert.Equal(SystemWarningLevel.CopyrightRemovalKey, warning.Level);
        Assert.EndsWith(" is not registered.", warning.Text);
    }

    [Fact]
    public async Task Licence_check_stays_unregistered_whatever_serial_number_is_saved()
    {
        var admin = fixture.Client(AdminId);

        // With redirects off, the configure response is the page itself, so its body can be
        // searched for the save notice and the registration status.
        var response = await admin.PostAsync("/Admin/ProductRewardsSettings/Configure", Form(("Enabled", true), ("SerialNumber", "3940202400AA")));
        var list = await admin.GetStringAsync("/Admin/ProductRewardsAdmin/List");

        Assert.Contains("The settings have been saved.", await response.Content.ReadAsStringAsync());
        Assert.Contains("(not registered)", await response.Content.ReadAsStringAsync());
        Assert.Contains("<div class=\"notice error\">The plug-in is not registered.</div>", list);
        await fixture.UseSettingsAsync();
    }
}
