// Stand-in for the host platform: the web framework parts that the plug-in uses (base controllers, filters,
// models, grids, menu, routing, widget zones, validators, themes) and the host's admin and public models.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string Admin = "Admin";
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller
    {
        /// <summary>
        /// A denied request gets a bare 403 status code here, while nopCommerce's base controller
        /// redirects to its Security/AccessDenied page.
        /// </summary>
        protected virtual IActionResult AccessDeniedView() => StatusCode(StatusCodes.Status403Forbidden);

        /// <summary>
        /// The error text is the fixed "Access denied", while nopCommerce sends its localized
        /// access-denied description.
        /// </summary>
        protected Task<IActionResult> AccessDeniedDataTablesJson() =>
            Task.FromResult<IActionResult>(Json(new { error = "Access denied" }));

        protected virtual async Task AddLocalesAsync<TLocalizedModelLocal>(ILanguageService languageService,
            IList<TLocalizedModelLocal> locales, Func<TLocalizedModelLocal, int, Task> configure)
            where TLocalizedModelLocal : ILocalizedLocaleModel, new()
        {
            foreach (var language in await languageService.GetAllLanguagesAsync(true))
            {
                var locale = new TLocalizedModelLocal { LanguageId = language.Id };
                if (configure != null)
                    await configure(locale, locale.LanguageId);
                locales.Add(locale);
            }
        }
    }

    public abstract class BasePluginController : BaseController
    {
    }

    /// <summary>The action answers only a posted form that holds one of the named buttons</summary>
    public class FormValueRequiredAttribute : ActionMethodSelectorAttribute
    {
        private readonly string[] _submitButtonNames;

        public FormValueRequiredAttribute(params string[] submitButtonNames)
        {
            _submitButtonNames = submitButtonNames;
        }

        public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
        {
            var request = routeContext.HttpContext.Request;
            return HttpMethods.IsPost(request.Method) && request.HasFormContentType
                && _submitButtonNames.Any(name => request.Form.ContainsKey(name));
        }
    }
}

namespace Nop.Web.Framework.Mvc
{
    public class NullJsonResult : JsonResult
    {
        public NullJsonResult() : base(null)
        {
        }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Challenges every customer but an admin</summary>
    public class AuthorizeAdminAttribute : Attribute, IAsyncAuthorizationFilter
    {
        /// <summary>
        /// This stub checks only the customer's IsAdmin flag, while nopCommerce asks its permission
        /// service for the access-admin-panel permission and has an ignore flag that skips the
        /// check.
        /// </summary>
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            var workContext = context.HttpContext.RequestServices.GetRequiredService<IWorkContext>();
            if (!(await workContext.GetCurrentCustomerAsync()).IsAdmin)
                context.Result = new ChallengeResult();
        }
    }

    /// <summary>The stand-in host serves plain HTTP: no page is moved to HTTPS</summary>
    public class HttpsRequirementAttribute : Attribute
    {
        public HttpsRequirementAttribute(bool ignore = false)
        {
            IgnoreFilter = ignore;
        }

        public bool IgnoreFilter { get; }
    }

    /// <summary>No captcha service is rebuilt: the posted captchaValid reaches the action as it is</summary>
    public class ValidateCaptchaAttribute : Attribute
    {
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }

        public override string DisplayName =>
            EngineContext.Current?.Resolve<ILocalizationService>()?.GetResourceAsync(ResourceKey).GetAwaiter().GetResult() ?? ResourceKey;
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent
    {
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class AdminWidgetZones
    {
        public const string ProductDetailsBlock = "admin_product_details_block";
        public const string CustomerDetailsBlock = "admin_customer_details_block";
    }

    public static class PublicWidgetZones
    {
        public const string HomepageTopMenu = "homepage_top_menu";
        public const string HomepageAfterTopMenu = "homepage_after_top_menu";
        public const string OrderDetailsAfterOrderSummary = "order_details_after_order_summary";
        public const string InformationPageAfterBody = "information_page_after_body";
    }
}

namespace Nop.Web.Framework.Menu
{
    public class SiteMapNode
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public string Url { get; set; }
        public string IconClass { get; set; }
        public bool Visible { get; set; }
        public RouteValueDictionary RouteValues { get; set; } = new();
        public IList<SiteMapNode> ChildNodes { get; set; } = new List<SiteMapNode>();
    }

    public interface IAdminMenuPlugin : Services.Plugins.IPlugin
    {
        Task ManageSiteMapAsync(SiteMapNode rootNode);
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }

    public abstract class BaseRouteProvider
    {
        /// <summary>The stand-in host puts no language in its URLs</summary>
        protected string GetLanguageRoutePattern() => "";
    }
}

namespace Nop.Web.Framework.Models
{
    public partial record BaseNopModel
    {
        public Dictionary<string, string> CustomProperties { get; set; } = new();
    }

    public partial record BaseNopEntityModel : BaseNopModel
    {
        public int Id { get; set; }
    }

    /// <summary>The DataTables request of a grid: Start and Length give the page</summary>
    public abstract partial record BaseSearchModel : BaseNopModel
    {
        private const int DefaultPageSize = 15;

        public int Draw { get; set; }
        public int Start { get; set; }
        public int Length { get; set; }
        public int Page => Start / PageSize + 1;
        public int PageSize => Length > 0 ? Length : DefaultPageSize;

        public void SetGridPageSize() => Length = DefaultPageSize;
    }

    public abstract partial record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; }
        public int Draw { get; set; }
        public int RecordsFiltered { get; set; }
        public int RecordsTotal { get; set; }
    }

    public interface ISettingsModel
    {
        int ActiveStoreScopeConfiguration { get; set; }
    }

    public interface ILocalizedLocaleModel
    {
        int LanguageId { get; set; }
    }

    public interface ILocalizedModel<TLocalizedModel>
    {
        IList<TLocalizedModel> Locales { get; set; }
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static class PagedListModelExtensions
    {
        public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel,
            BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
        {
            // The stub has no null checks. For a null data function or object list, nopCommerce
            // fills an empty list and zero counts, while this code throws.
            listModel.Data = await dataFillFunction().ToListAsync();
            listModel.Draw = searchModel.Draw;
            listModel.RecordsTotal = listModel.RecordsFiltered = objectList.TotalCount;
            return listModel;
        }
    }
}

namespace Nop.Web.Framework.Extensions
{
    public static class SelectListExtensions
    {
        public static bool SelectionIsNotPossible(this IList<SelectListItem> items, bool ignoreZeroValue = true) =>
            items.Count(item => !ignoreZeroValue || item.Value != "0") < 2;
    }
}

namespace Nop.Web.Framework.Validators
{
    public abstract class BaseNopValidator<TModel> : AbstractValidator<TModel> where TModel : class
    {
    }

    public static class ValidatorExtensions
    {
        public static IRuleBuilderOptions<T, TProperty> WithMessageAwait<T, TProperty>(this IRuleBuilderOptions<T, TProperty> rule, Task<string> message) =>
            rule.WithMessage(_ => message.GetAwaiter().GetResult());
    }
}

namespace Nop.Web.Framework.Themes
{
    public interface IThemeContext
    {
        Task<string> GetWorkingThemeNameAsync();
    }

    /// <summary>The theme is the host's setting "Theme"</summary>
    public class ThemeContext : IThemeContext
    {
        private readonly IConfiguration _configuration;

        public ThemeContext(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Only configuration is read, with DefaultClean when the key is missing. nopCommerce takes
        /// the working theme from the store's theme settings and the customer's chosen theme.
        /// </summary>
        public Task<string> GetWorkingThemeNameAsync() => Task.FromResult(_configuration["Theme"] ?? "DefaultClean");
    }
}

namespace Nop.Web.Controllers
{
    public abstract class BasePublicController : Framework.Controllers.BaseController
    {
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    [Area(Framework.AreaNames.Admin)]
    [AuthorizeAdmin]
    public abstract class BaseAdminController : Framework.Controllers.BaseController
    {
    }
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
    public static class MappingExtensions
    {
        public static TModel ToModel<TModel>(this BaseEntity entity) where TModel : BaseNopEntityModel =>
            AutoMapperConfiguration.Mapper.Map<TModel>(entity);

        public static TModel ToSettingsModel<TModel>(this ISettings settings) where TModel : BaseNopModel, ISettingsModel =>
            AutoMapperConfiguration.Mapper.Map<TModel>(settings);

        public static TSettings ToSettings<TSettings, TModel>(this TModel model, TSettings settings)
            where TSettings : class, ISettings, new() where TModel : BaseNopModel, ISettingsModel =>
            AutoMapperConfiguration.Mapper.Map(model, settings);
    }
}

namespace Nop.Web.Areas.Admin.Models.Catalog
{
    public partial record ProductModel : BaseNopEntityModel
    {
        public string Name { get; set; }
        public bool Published { get; set; }
    }

    public partial record AddProductToCategorySearchModel : BaseSearchModel
    {
        public string SearchProductName { get; set; }
    }

    public partial record AddProductToCategoryListModel : BasePagedListModel<ProductModel>
    {
    }

    public partial record AddProductToCategoryModel : BaseNopModel
    {
        public IList<int> SelectedProductIds { get; set; } = new List<int>();
    }
}

namespace Nop.Web.Areas.Admin.Models.Customers
{
    public partial record CustomerModel : BaseNopEntityModel
    {
        public string Email { get; set; }
    }
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel
    {
        CopyrightRemovalKey
    }

    public partial record SystemWarningModel : BaseNopModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = new List<SystemWarningModel>();
    }
}

namespace Nop.Web.Areas.Admin.Factories
{
    public interface IBaseAdminModelFactory
    {
        Task PrepareStoresAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null);
    }

    public class BaseAdminModelFactory : IBaseAdminModelFactory
    {
        private readonly IStoreService _storeService;

        public BaseAdminModelFactory(IStoreService storeService)
        {
            _storeService = storeService;
        }

        /// <summary>
        /// The default item falls back to the fixed text "All", while nopCommerce uses its
        /// localized Admin.Common.All resource and throws on a null list.
        /// </summary>
        public async Task PrepareStoresAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null)
        {
            foreach (var store in await _storeService.GetAllStoresAsync())
                items.Add(new SelectListItem { Value = store.Id.ToString(), Text = store.Name });
            if (withSpecialDefaultItem)
                items.Insert(0, new SelectListItem { Value = "0", Text = defaultItemText ?? "All" });
        }
    }

    public interface ICategoryModelFactory
    {
        Task<AddProductToCategorySearchModel> PrepareAddProductToCategorySearchModelAsync(AddProductToCategorySearchModel searchModel);
        Task<AddProductToCategoryListModel> PrepareAddProductToCategoryListModelAsync(AddProductToCategorySearchModel searchModel);
    }

    /// <summary>Only the product search of the "add product" pop-up</summary>
    public class CategoryModelFactory : ICategoryModelFactory
    {
        private readonly IRepository<Product> _productRepository;

        public CategoryModelFactory(IRepository<Product> productRepository)
        {
            _productRepository = productRepository;
        }

        public Task<AddProductToCategorySearchModel> PrepareAddProductToCategorySearchModelAsync(AddProductToCategorySearchModel searchModel)
        {
            searchModel.SetGridPageSize();
            return Task.FromResult(searchModel);
        }

        /// <summary>
        /// The only filters are the deleted flag and a name substring, with results ordered by Id.
        /// nopCommerce searches through its product service, which also filters by category,
        /// manufacturer, store, vendor and product type.
        /// </summary>
        public async Task<AddProductToCategoryListModel> PrepareAddProductToCategoryListModelAsync(AddProductToCategorySearchModel searchModel)
        {
            var query = _productRepository.Table.Where(product => !product.Deleted);
            if (!string.IsNullOrWhiteSpace(searchModel.SearchProductName))
                query = query.Where(product => product.Name.Contains(searchModel.SearchProductName));
            var products = await query.OrderBy(product => product.Id).ToPagedListAsync(searchModel.Page - 1, searchModel.PageSize);
            return await new AddProductToCategoryListModel().PrepareToGridAsync(searchModel, products, () =>
                products.SelectAwait(product => Task.FromResult(new ProductModel { Id = product.Id, Name = product.Name, Published = product.Published })));
        }
    }
}

namespace Nop.Web.Models.Customer
{
    public partial record CustomerNavigationModel : BaseNopModel
    {
        public int SelectedTab { get; set; }
    }
}

namespace Nop.Web.Models.Catalog
{
    public partial record ProductEmailAFriendModel : BaseNopModel
    {
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public string ProductSeName { get; set; }
        public string FriendEmail { get; set; }
        public string YourEmailAddress { get; set; }
        public string PersonalMessage { get; set; }
        public bool SuccessfullySent { get; set; }
        public string Result { get; set; }
        public bool DisplayCaptcha { get; set; }
    }
}

namespace Nop.Web.Factories
{
    public interface ICustomerModelFactory
    {
        Task<Models.Customer.CustomerNavigationModel> PrepareCustomerNavigationModelAsync(int selectedTabId = 0);
    }

    public class CustomerModelFactory : ICustomerModelFactory
    {
        /// <summary>
        /// Only SelectedTab is set, while nopCommerce's factory also builds the list of account
        /// navigation items.
        /// </summary>
        public Task<Models.Customer.CustomerNavigationModel> PrepareCustomerNavigationModelAsync(int selectedTabId = 0) =>
            Task.FromResult(new Models.Customer.CustomerNavigationModel { SelectedTab = selectedTabId });
    }
}
