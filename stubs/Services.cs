// Stand-in for the host platform: the services that the plug-in calls, each doing its work over the data layer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LinqToDB;
using LinqToDB.Async;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Localization;

namespace Nop.Core
{
    public class WorkContext : IWorkContext
    {
        /// <summary>The cookie that names the current customer (no sign-in service is rebuilt)</summary>
        public const string CustomerCookie = "Nop.Customer";

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IRepository<Customer> _customerRepository;
        private readonly IRepository<Language> _languageRepository;

        public WorkContext(IHttpContextAccessor httpContextAccessor, IRepository<Customer> customerRepository, IRepository<Language> languageRepository)
        {
            _httpContextAccessor = httpContextAccessor;
            _customerRepository = customerRepository;
            _languageRepository = languageRepository;
        }

        public async Task<Customer> GetCurrentCustomerAsync()
        {
            var context = _httpContextAccessor.HttpContext;
            if (context == null)
                return new Customer();
            if (context.Items[CustomerCookie] is Customer current)
                return current;

            var customer = int.TryParse(context.Request.Cookies[CustomerCookie], out var id) ? await _customerRepository.GetByIdAsync(id) : null;
            if (customer == null)
            {
                customer = new Customer();
                await _customerRepository.InsertAsync(customer);
                context.Response.Cookies.Append(CustomerCookie, customer.Id.ToString(), new CookieOptions { HttpOnly = true });
            }

            context.Items[CustomerCookie] = customer;
            return customer;
        }

        public async Task<Language> GetWorkingLanguageAsync()
        {
            var items = _httpContextAccessor.HttpContext?.Items;
            if (items?[nameof(Language)] is Language working)
                return working;

            // Only the customer's saved LanguageId is used here, with the first published language
            // by Id as the fallback. The nopCommerce work context also weighs the store's default
            // language and the store limits on languages, so it can choose a different language.
            var customer = await GetCurrentCustomerAsync();
            var languages = await _languageRepository.Table.Where(language => language.Published).OrderBy(language => language.Id).ToListAsync();
            working = languages.FirstOrDefault(language => language.Id == customer.LanguageId) ?? languages.FirstOrDefault();
            if (items != null)
                items[nameof(Language)] = working;
            return working;
        }
    }

    public class StoreContext : IStoreContext
    {
        /// <summary>The cookie that holds the admin's choice of store scope</summary>
        public const string StoreScopeCookie = "Nop.StoreScope";

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IRepository<Store> _storeRepository;

        public StoreContext(IHttpContextAccessor httpContextAccessor, IRepository<Store> storeRepository)
        {
            _httpContextAccessor = httpContextAccessor;
            _storeRepository = storeRepository;
        }

        /// <summary>The first store serves every host</summary>
        public Task<Store> GetCurrentStoreAsync() => _storeRepository.Table.OrderBy(store => store.Id).FirstOrDefaultAsync();

        public async Task<int> GetActiveStoreScopeConfigurationAsync()
        {
            if (await _storeRepository.Table.CountAsync() < 2)
                return 0;
            // The store scope here comes from a cookie and is checked only against the stored
            // stores. nopCommerce instead reads it from an attribute of the current customer. With
            // fewer than two stores, both give 0, the shared scope.
            var cookie = _httpContextAccessor.HttpContext?.Request.Cookies[StoreScopeCookie];
            return int.TryParse(cookie, out var storeId) && await _storeRepository.GetByIdAsync(storeId) != null ? storeId : 0;
        }
    }
}

namespace Nop.Services
{
    public static class EnumExtensions
    {
        public static async Task<IList<SelectListItem>> ToSelectListAsync<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true) where TEnum : struct, Enum
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            var items = new List<SelectListItem>();
            foreach (var value in Enum.GetValues<TEnum>())
                items.Add(new SelectListItem
                {
                    Value = Convert.ToInt32(value).ToString(),
                    Text = await localizationService.GetLocalizedEnumAsync(value),
                    Selected = markCurrentAsSelected && value.Equals(enumObj)
                });
            return items;
        }
    }
}

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        T LoadSetting<T>(int storeId = 0) where T : ISettings, new();
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        void SaveSetting<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false);
        Task ClearCacheAsync();
    }

    /// <summary>Settings are rows "type.property" per store; store 0 holds the shared values. Nothing is cached.</summary>
    public class SettingService : ISettingService
    {
        private readonly IRepository<Setting> _settingRepository;

        public SettingService(IRepository<Setting> settingRepository)
        {
            _settingRepository = settingRepository;
        }

        private static string GetKey<T>(string propertyName) => (typeof(T).Name + "." + propertyName).ToLowerInvariant();

        private static string GetKey<T, TPropType>(Expression<Func<T, TPropType>> keySelector) =>
            GetKey<T>(((MemberExpression)keySelector.Body).Member.Name);

        private static IEnumerable<PropertyInfo> Properties<T>() => typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite);

        private Task<Setting> FindAsync(string key, int storeId) =>
            _settingRepository.Table.FirstOrDefaultAsync(setting => setting.Name == key && setting.StoreId == storeId);

        private async Task SetSettingAsync(string key, object value, int storeId)
        {
            var setting = await FindAsync(key, storeId);
            if (setting == null)
                await _settingRepository.InsertAsync(new Setting { Name = key, Value = CommonHelper.ToText(value), StoreId = storeId });
            else
            {
                setting.Value = CommonHelper.ToText(value);
                await _settingRepository.UpdateAsync(setting);
            }
        }

        public T LoadSetting<T>(int storeId = 0) where T : ISettings, new()
        {
            var prefix = GetKey<T>("");
            var values = _settingRepository.Table
                .Where(setting => setting.Name.StartsWith(prefix) && (setting.StoreId == 0 || setting.StoreId == storeId))
                .OrderBy(setting => setting.StoreId).ToList()
                .GroupBy(setting => setting.Name).ToDictionary(group => group.Key, group => group.Last().Value);

            var settings = new T();
            foreach (var property in Properties<T>())
                if (values.TryGetValue(GetKey<T>(property.Name), out var value))
                    property.SetValue(settings, CommonHelper.To(value, property.PropertyType));
            return settings;
        }

        public Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() => Task.FromResult(LoadSetting<T>(storeId));

        public void SaveSetting<T>(T settings, int storeId = 0) where T : ISettings, new() => SaveSettingAsync(settings, storeId).GetAwaiter().GetResult();

        public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in Properties<T>())
                await SetSettingAsync(GetKey<T>(property.Name), property.GetValue(settings), storeId);
        }

        public Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new() =>
            SetSettingAsync(GetKey(keySelector), keySelector.Compile()(settings), storeId);

        public async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            if (overrideForStore || storeId == 0)
                await SaveSettingAsync(settings, keySelector, storeId);
            else if (await FindAsync(GetKey(keySelector), storeId) is Setting setting)
                await _settingRepository.DeleteAsync(setting);
        }

        public async Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new() =>
            await FindAsync(GetKey(keySelector), storeId) != null;

        public async Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            var prefix = GetKey<T>("");
            foreach (var setting in await _settingRepository.Table.Where(setting => setting.Name.StartsWith(prefix)).ToListAsync())
                await _settingRepository.DeleteAsync(setting);
        }

        public async Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            key = key.Trim().ToLowerInvariant();
            var setting = await FindAsync(key, storeId) ?? (loadSharedValueIfNotFound && storeId > 0 ? await FindAsync(key, 0) : null);
            return setting == null ? defaultValue : (T)CommonHelper.To(setting.Value, typeof(T));
        }

        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Localization
{
    public interface ILanguageService
    {
        Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false);
    }

    public class LanguageService : ILanguageService
    {
        private readonly IRepository<Language> _languageRepository;

        public LanguageService(IRepository<Language> languageRepository)
        {
            _languageRepository = languageRepository;
        }

        /// <summary>
        /// Languages are ordered by Id only. nopCommerce orders them by DisplayOrder first and then
        /// by Id, so a list built from this stub may come out in a different order.
        /// </summary>
        public async Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false) =>
            await _languageRepository.Table.Where(language => showHidden || language.Published).OrderBy(language => language.Id).ToListAsync();
    }

    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct;
        Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TEntity : BaseEntity;
        Task<string> GetLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, int storeId, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TSettings : ISettings, new();
        Task SaveLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, string value) where TSettings : ISettings, new();
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null);
    }

    /// <summary>Resources per language; localized values of entities and settings, shown where two languages are published</summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly IRepository<LocaleStringResource> _resourceRepository;
        private readonly IRepository<LocalizedProperty> _localizedPropertyRepository;
        private readonly IRepository<Language> _languageRepository;
        private readonly IWorkContext _workContext;

        public LocalizationService(IRepository<LocaleStringResource> resourceRepository, IRepository<LocalizedProperty> localizedPropertyRepository,
            IRepository<Language> languageRepository, IWorkContext workContext)
        {
            _resourceRepository = resourceRepository;
            _localizedPropertyRepository = localizedPropertyRepository;
            _languageRepository = languageRepository;
            _workContext = workContext;
        }

        private static string MemberName(LambdaExpression keySelector) => ((MemberExpression)keySelector.Body).Member.Name;

        private async Task<int> LanguageIdAsync(int? languageId) => languageId ?? (await _workContext.GetWorkingLanguageAsync())?.Id ?? 0;

        private async Task<string> FindResourceAsync(string resourceKey, int languageId)
        {
            var name = (resourceKey ?? "").Trim().ToLowerInvariant();
            var resource = await _resourceRepository.Table.FirstOrDefaultAsync(r => r.LanguageId == languageId && r.ResourceName == name);
            return resource?.ResourceValue;
        }

        private Task<LocalizedProperty> FindPropertyAsync(string group, string key, int entityId, int languageId) =>
            _localizedPropertyRepository.Table.FirstOrDefaultAsync(p =>
                p.LocaleKeyGroup == group && p.LocaleKey == key && p.EntityId == entityId && p.LanguageId == languageId);

        private async Task<string> FindLocalizedValueAsync(string group, string key, int entityId, int languageId, bool ensureTwoPublishedLanguages)
        {
            if (ensureTwoPublishedLanguages && await _languageRepository.Table.CountAsync(language => language.Published) < 2)
                return null;
            return (await FindPropertyAsync(group, key, entityId, languageId))?.LocaleValue;
        }

        public async Task<string> GetResourceAsync(string resourceKey) =>
            await FindResourceAsync(resourceKey, await LanguageIdAsync(null)) ?? resourceKey;

        /// <summary>
        /// When no resource exists, this stub returns the raw enum name, such as "NotYetShipped".
        /// nopCommerce instead passes the name through CommonHelper.ConvertEnum, which splits it
        /// into words, such as "Not Yet Shipped".
        /// </summary>
        public async Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct =>
            await FindResourceAsync($"Enums.{typeof(TEnum)}.{enumValue}", await LanguageIdAsync(languageId)) ?? enumValue.ToString();

        public async Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TEntity : BaseEntity
        {
            var value = await FindLocalizedValueAsync(typeof(TEntity).Name, MemberName(keySelector), entity.Id, await LanguageIdAsync(languageId), ensureTwoPublishedLanguages);
            if (!string.IsNullOrEmpty(value))
                return (TPropType)CommonHelper.To(value, typeof(TPropType));
            return returnDefaultValue ? keySelector.Compile()(entity) : default;
        }

        /// <summary>Localized settings are kept for all stores; the store's own value comes with the settings given</summary>
        public async Task<string> GetLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, int storeId, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TSettings : ISettings, new()
        {
            var value = await FindLocalizedValueAsync(typeof(TSettings).Name, MemberName(keySelector), 0, languageId, ensureTwoPublishedLanguages);
            if (!string.IsNullOrEmpty(value))
                return value;
            return returnDefaultValue ? keySelector.Compile()(settings) : null;
        }

        public async Task SaveLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, string value) where TSettings : ISettings, new()
        {
            var group = typeof(TSettings).Name;
            var key = MemberName(keySelector);
            var property = await FindPropertyAsync(group, key, 0, languageId);
            if (property == null && !string.IsNullOrEmpty(value))
                await _localizedPropertyRepository.InsertAsync(new LocalizedProperty { LocaleKeyGroup = group, LocaleKey = key, LanguageId = languageId, LocaleValue = value });
            else if (property != null && string.IsNullOrEmpty(value))
                await _localizedPropertyRepository.DeleteAsync(property);
            else if (property != null)
            {
                property.LocaleValue = value;
                await _localizedPropertyRepository.UpdateAsync(property);
            }
        }

        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
        {
            var languageIds = languageId.HasValue
                ? new List<int> { languageId.Value }
                : await _languageRepository.Table.Select(language => language.Id).ToListAsync();
            foreach (var id in languageIds)
            {
                var existing = (await _resourceRepository.Table.Where(r => r.LanguageId == id).ToListAsync()).ToDictionary(r => r.ResourceName);
                foreach (var (key, value) in resources)
                {
                    var name = key.Trim().ToLowerInvariant();
                    if (existing.TryGetValue(name, out var resource))
                    {
                        resource.ResourceValue = value;
                        await _resourceRepository.UpdateAsync(resource);
                    }
                    else
                        await _resourceRepository.InsertAsync(new LocaleStringResource { LanguageId = id, ResourceName = name, ResourceValue = value });
                }
            }
        }

        public async Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null)
        {
            var prefix = resourceNamePrefix.Trim().ToLowerInvariant();
            var resources = await _resourceRepository.Table
                .Where(r => r.ResourceName.StartsWith(prefix) && (languageId == null || r.LanguageId == languageId)).ToListAsync();
            foreach (var resource in resources)
                await _resourceRepository.DeleteAsync(resource);
        }
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();
        IList<Store> GetAllStores();
        Task<Store> GetStoreByIdAsync(int storeId);
    }

    public class StoreService : IStoreService
    {
        private readonly IRepository<Store> _storeRepository;

        public StoreService(IRepository<Store> storeRepository)
        {
            _storeRepository = storeRepository;
        }

        /// <summary>
        /// Stores are ordered by Id only, here and in the synchronous overload. nopCommerce orders
        /// them by DisplayOrder first and then by Id.
        /// </summary>
        public async Task<IList<Store>> GetAllStoresAsync() => await _storeRepository.Table.OrderBy(store => store.Id).ToListAsync();

        public IList<Store> GetAllStores() => _storeRepository.Table.OrderBy(store => store.Id).ToList();

        public Task<Store> GetStoreByIdAsync(int storeId) => _storeRepository.GetByIdAsync(storeId);
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<bool> IsRegisteredAsync(Customer customer);
        Task<bool> IsGuestAsync(Customer customer);
        Task<Customer> GetCustomerByEmailAsync(string email);
        Task<Customer> GetCustomerByIdAsync(int customerId);
        Task<string> GetCustomerFullNameAsync(Customer customer);
    }

    public class CustomerService : ICustomerService
    {
        private readonly IRepository<Customer> _customerRepository;

        public CustomerService(IRepository<Customer> customerRepository)
        {
            _customerRepository = customerRepository;
        }

        /// <summary>
        /// This reads a flag on the customer entity. nopCommerce decides registered and guest
        /// status from the customer's role mappings, so a customer can also be neither, whereas in
        /// this stub every customer is one or the other.
        /// </summary>
        public Task<bool> IsRegisteredAsync(Customer customer) => Task.FromResult(customer.IsRegistered);

        public Task<bool> IsGuestAsync(Customer customer) => Task.FromResult(!customer.IsRegistered);

        public async Task<Customer> GetCustomerByEmailAsync(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return null;
            var lowered = email.Trim().ToLower();
            return await _customerRepository.Table.OrderBy(c => c.Id).FirstOrDefaultAsync(c => c.Email.ToLower() == lowered);
        }

        public Task<Customer> GetCustomerByIdAsync(int customerId) => _customerRepository.GetByIdAsync(customerId);

        public Task<string> GetCustomerFullNameAsync(Customer customer) => Task.FromResult($"{customer.FirstName} {customer.LastName}".Trim());
    }
}

namespace Nop.Services.Orders
{
    public interface IRewardPointService
    {
        Task AddRewardPointsHistoryEntryAsync(Customer customer, int points, int storeId, string message = "");
    }

    public class RewardPointService : IRewardPointService
    {
        private readonly IRepository<RewardPointsHistory> _historyRepository;

        public RewardPointService(IRepository<RewardPointsHistory> historyRepository)
        {
            _historyRepository = historyRepository;
        }

        public async Task AddRewardPointsHistoryEntryAsync(Customer customer, int points, int storeId, string message = "")
        {
            var last = await _historyRepository.Table.Where(h => h.CustomerId == customer.Id && h.StoreId == storeId)
                .OrderByDescending(h => h.Id).FirstOrDefaultAsync();
            await _historyRepository.InsertAsync(new RewardPointsHistory
            {
                CustomerId = customer.Id,
                StoreId = storeId,
                Points = points,
                PointsBalance = (last?.PointsBalance ?? 0) + points,
                Message = message,
                CreatedOnUtc = DateTime.UtcNow
            });
        }
    }

    public interface IOrderService
    {
        Task<Order> GetOrderByIdAsync(int orderId);
        Task<IList<OrderItem>> GetOrderItemsAsync(int orderId);
        Task<IPagedList<Order>> SearchOrdersAsync(int storeId = 0, int customerId = 0, int productId = 0, List<int> orderStatusIds = null, int pageIndex = 0, int pageSize = int.MaxValue);
    }

    public class OrderService : IOrderService
    {
        private readonly IRepository<Order> _orderRepository;
        private readonly IRepository<OrderItem> _orderItemRepository;

        public OrderService(IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository)
        {
            _orderRepository = orderRepository;
            _orderItemRepository = orderItemRepository;
        }

        public Task<Order> GetOrderByIdAsync(int orderId) => _orderRepository.GetByIdAsync(orderId);

        public async Task<IList<OrderItem>> GetOrderItemsAsync(int orderId) =>
            await _orderItemRepository.Table.Where(item => item.OrderId == orderId).OrderBy(item => item.Id).ToListAsync();

        public Task<IPagedList<Order>> SearchOrdersAsync(int storeId = 0, int customerId = 0, int productId = 0, List<int> orderStatusIds = null, int pageIndex = 0, int pageSize = int.MaxValue)
        {
            var query = _orderRepository.Table;
            if (storeId > 0)
                query = query.Where(order => order.StoreId == storeId);
            if (customerId > 0)
                query = query.Where(order => order.CustomerId == customerId);
            if (productId > 0)
                query = query.Where(order => _orderItemRepository.Table.Any(item => item.OrderId == order.Id && item.ProductId == productId));
            if (orderStatusIds?.Count > 0)
                query = query.Where(order => orderStatusIds.Contains(order.OrderStatusId));
            // Orders are returned newest Id first, and soft-deleted orders are not filtered out.
            // nopCommerce excludes orders marked Deleted and sorts them by creation date, newest
            // first.
            return query.OrderByDescending(order => order.Id).ToPagedListAsync(pageIndex, pageSize);
        }
    }
}
