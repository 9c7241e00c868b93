// The example host: does the host platform's part of loading and running the plug-in on the stand-in (stubs/).
using System;
using System.IO;
using System.Linq;
using FluentValidation.AspNetCore;
using LinqToDB;
using MelveVo.Plugin.Referral.ProductRewards;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Security;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Catalog;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Events;
using Nop.Services.Helpers;
using Nop.Services.Html;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Factories;
using Nop.Web.Framework.Menu;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Framework.Themes;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;
var root = AppContext.BaseDirectory;
var pluginAssembly = typeof(ProductRewardsPlugin).Assembly;
// The DataFile setting is read relative to the base directory, with "App_Data/example.db" when it
// is unset. Path.Combine returns an absolute configured path unchanged. Both the data options and
// the migration manager call this, so migrations and queries use the same file.
string DataFile(IConfiguration configuration) => Path.Combine(root, configuration["DataFile"] ?? "App_Data/example.db");

// data: one SQLite file
services.AddSingleton(sp => NopDataSettings.Options(DataFile(sp.GetRequiredService<IConfiguration>())));
// Each request scope gets its own DataContext, built from the singleton DataOptions registered
// just above.
services.AddScoped(sp => new DataContext(sp.GetRequiredService<DataOptions>()));
// The open generic registration gives every IRepository<TEntity> an EntityRepository<TEntity>.
services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
services.AddSingleton<IMigrationManager>(sp => new MigrationManager(DataFile(sp.GetRequiredService<IConfiguration>())));

// the host's services
services.AddHttpContextAccessor();
// The accessors and the cache are singletons shared by all requests. The services below are
// scoped, so each request gets its own instances. Outside a request, NopEngine resolves them from
// one root scope that is kept for the whole run.
services.AddSingleton<IActionContextAccessor, ActionContextAccessor>();
services.AddSingleton<INopFileProvider>(new NopFileProvider(root));
services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
services.AddScoped<IWebHelper, WebHelper>();
services.AddScoped<IWorkContext, WorkContext>();
services.AddScoped<IStoreContext, StoreContext>();
services.AddScoped<ISettingService, SettingService>();
services.AddScoped<ILanguageService, LanguageService>();
services.AddScoped<ILocalizationService, LocalizationService>();
services.AddScoped<IStoreService, StoreService>();
services.AddScoped<ICustomerService, CustomerService>();
services.AddScoped<IProductService, ProductService>();
services.AddScoped<IOrderService, OrderService>();
services.AddScoped<IRewardPointService, RewardPointService>();
services.AddScoped<IAddressService, AddressService>();
services.AddScoped<IDiscountService, DiscountService>();
services.AddScoped<ILogger, NopLogger>();
services.AddScoped<ICustomerActivityService, CustomerActivityService>();
services.AddScoped<INotificationService, NotificationService>();
services.AddScoped<ITokenizer, Tokenizer>();
services.AddScoped<IMessageTokenProvider, MessageTokenProvider>();
services.AddScoped<IMessageTemplateService, MessageTemplateService>();
services.AddScoped<IEmailAccountService, EmailAccountService>();
services.AddScoped<IQueuedEmailService, QueuedEmailService>();
services.AddScoped<IWorkflowMessageService, WorkflowMessageService>();
services.AddScoped<IEventPublisher, EventPublisher>();
services.AddScoped<IScheduleTaskService, ScheduleTaskService>();
services.AddScoped<IPermissionService, PermissionService>();
services.AddScoped<IDateTimeHelper, DateTimeHelper>();
services.AddScoped<IHtmlFormatter, HtmlFormatter>();
services.AddScoped<IUrlRecordService, UrlRecordService>();
services.AddScoped<IThemeContext, ThemeContext>();
services.AddScoped<IBaseAdminModelFactory, BaseAdminModelFactory>();
services.AddScoped<ICategoryModelFactory, CategoryModelFactory>();
services.AddScoped<ICustomerModelFactory, CustomerModelFactory>();

// settings that constructors take, loaded for the current store in each request
void AddSettings<T>() where T : class, ISettings, new() => services.AddScoped(sp =>
    sp.GetRequiredService<ISettingService>().LoadSetting<T>(sp.GetRequiredService<IStoreContext>().GetCurrentStoreAsync().GetAwaiter().GetResult()?.Id ?? 0));
// AddSettings registers a scoped factory. In each scope it loads T for the current store, blocking
// on the store lookup, and falls back to store id 0 when there is no current store. A constructor
// that takes, for example, CatalogSettings receives that per-request copy.
AddSettings<ProductRewardsSettings>();
AddSettings<CatalogSettings>();
AddSettings<CaptchaSettings>();
AddSettings<WidgetSettings>();
AddSettings<EmailAccountSettings>();

// the plug-in: its start-up classes, event consumers, mapper profiles, and the plug-in itself
var pluginTypes = pluginAssembly.GetTypes().Where(type => type.IsClass && !type.IsAbstract).ToList();
// Start-up classes are created through their parameterless constructors and sorted by ascending
// Order. The same instances run ConfigureServices now and Configure after Build, in the same
// order.
var startups = pluginTypes.Where(typeof(INopStartup).IsAssignableFrom).Select(type => (INopStartup)Activator.CreateInstance(type)).OrderBy(s => s.Order).ToList();
foreach (var startup in startups)
    startup.ConfigureServices(services, builder.Configuration);
foreach (var type in pluginTypes)
    foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
        services.AddScoped(consumer, type);
AutoMapperConfiguration.Init(new AutoMapper.MapperConfiguration(config =>
{
    // Mapper profiles are sorted by Order before being added. The mapper is built and stored
    // statically before the app exists.
    foreach (var profile in pluginTypes.Where(typeof(IOrderedMapperProfile).IsAssignableFrom).Select(Activator.CreateInstance).Cast<IOrderedMapperProfile>().OrderBy(p => p.Order))
        config.AddProfile((AutoMapper.Profile)profile);
}));
services.AddScoped(sp =>
{
    // ActivatorUtilities fills the plug-in's constructor from the scope's services. The
    // descriptor's SystemName is the assembly name.
    var plugin = ActivatorUtilities.CreateInstance<ProductRewardsPlugin>(sp);
    plugin.PluginDescriptor = new PluginDescriptor { SystemName = pluginAssembly.GetName().Name };
    return plugin;
});
// Both plug-in interfaces forward to the scoped ProductRewardsPlugin registration, so within one
// request they share a single instance.
services.AddScoped<IWidgetPlugin>(sp => sp.GetRequiredService<ProductRewardsPlugin>());
services.AddScoped<IAdminMenuPlugin>(sp => sp.GetRequiredService<ProductRewardsPlugin>());

// MVC, with the plug-in's views compiled at run time from the host's Plugins/ folder
services.AddControllersWithViews().AddRazorRuntimeCompilation(options => options.FileProviders.Add(new PhysicalFileProvider(root)));
services.AddFluentValidationAutoValidation();
services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie();

var app = builder.Build();
// EngineContext must be created after Build and before the start-up Configure calls and the
// install below. InstallLocaleResources and ZENDATRALogger resolve their services through
// EngineContext.Current.
EngineContext.Create(app.Services);
foreach (var startup in startups)
    startup.Configure(app);
app.MapControllerRoute("areaRoute", "{area:exists}/{controller}/{action=Index}/{id?}");
// Route providers are registered in descending Priority, so higher-priority routes come first,
// after the area route and before the attribute routes of MapControllers.
foreach (var routeProvider in pluginTypes.Where(typeof(IRouteProvider).IsAssignableFrom).Select(type => (IRouteProvider)Activator.CreateInstance(type)).OrderByDescending(p => p.Priority))
    routeProvider.RegisterRoutes(app);
app.MapControllers();

// a new database gets the host's tables and data, then the plug-in is installed
var dataFile = DataFile(app.Configuration);
// Installation happens only when the data file is missing. An existing file, even an empty one,
// skips all of it.
if (!File.Exists(dataFile))
{
    Directory.CreateDirectory(Path.GetDirectoryName(dataFile));
    var migrationManager = app.Services.GetRequiredService<IMigrationManager>();
    // The order matters: host tables, then seed rows, then the plug-in's Installation migrations,
    // then the plug-in's InstallAsync.
    migrationManager.ApplyUpMigrations(typeof(HostSchemaMigration).Assembly, MigrationProcessType.Installation);
    await HostSchemaMigration.SeedAsync(app.Services);
    migrationManager.ApplyUpMigrations(pluginAssembly, MigrationProcessType.Installation);
    // The plug-in is registered as scoped, so outside a request it is resolved from a scope
    // created here.
    using var scope = app.Services.CreateScope();
    await scope.ServiceProvider.GetRequiredService<ProductRewardsPlugin>().InstallAsync();
}

app.Run();

public partial class Program
{
}
