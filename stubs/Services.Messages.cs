// Stand-in for the host platform: catalog, common, discount, logging, messaging, plug-in, task, security,
// date, HTML, SEO, widget and event services that the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LinqToDB;
using LinqToDB.Async;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Localization;

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
    }

    public class ProductService : IProductService
    {
        private readonly IRepository<Product> _productRepository;

        public ProductService(IRepository<Product> productRepository)
        {
            _productRepository = productRepository;
        }

        public Task<Product> GetProductByIdAsync(int productId) => _productRepository.GetByIdAsync(productId);
    }
}

namespace Nop.Services.Common
{
    using Nop.Services.Plugins;

    public interface IMiscPlugin : IPlugin
    {
    }

    /// <summary>Generic attributes: resolved by the plug-in, none of their members called; not registered here</summary>
    public interface IGenericAttributeService
    {
    }

    public interface IAddressService
    {
        Task<Address> GetAddressByIdAsync(int addressId);
    }

    public class AddressService : IAddressService
    {
        private readonly IRepository<Address> _addressRepository;

        public AddressService(IRepository<Address> addressRepository)
        {
            _addressRepository = addressRepository;
        }

        public Task<Address> GetAddressByIdAsync(int addressId) => _addressRepository.GetByIdAsync(addressId);
    }
}

namespace Nop.Services.Discounts
{
    public interface IDiscountService
    {
        Task<IList<Discount>> GetAllDiscountsAsync(bool showHidden = false);
        Task<Discount> GetDiscountByIdAsync(int discountId);
    }

    /// <summary>The stand-in's discounts have no dates, so none is hidden</summary>
    public class DiscountService : IDiscountService
    {
        private readonly IRepository<Discount> _discountRepository;

        public DiscountService(IRepository<Discount> discountRepository)
        {
            _discountRepository = discountRepository;
        }

        public async Task<IList<Discount>> GetAllDiscountsAsync(bool showHidden = false) =>
            await _discountRepository.Table.OrderBy(discount => discount.Id).ToListAsync();

        public Task<Discount> GetDiscountByIdAsync(int discountId) => _discountRepository.GetByIdAsync(discountId);
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task ErrorAsync(string message, Exception exception = null);
    }

    /// <summary>Hands the host's log entries to ASP.NET Core's logging</summary>
    public class NopLogger : ILogger
    {
        /// <summary>
        /// This stub writes only to ASP.NET Core logging, unlike nopCommerce's default logger,
        /// which saves a Log row in the database.
        /// </summary>
        private readonly ILogger<NopLogger> _logger;

        public NopLogger(ILogger<NopLogger> logger)
        {
            _logger = logger;
        }

        public Task ErrorAsync(string message, Exception exception = null)
        {
            _logger.LogError(exception, "{Message}", message);
            return Task.CompletedTask;
        }
    }

    public interface ICustomerActivityService
    {
        Task<ActivityLog> InsertActivityAsync(string systemKeyword, string comment, BaseEntity entity = null);
    }

    public class CustomerActivityService : ICustomerActivityService
    {
        private readonly IRepository<ActivityLog> _activityLogRepository;
        private readonly IWorkContext _workContext;

        public CustomerActivityService(IRepository<ActivityLog> activityLogRepository, IWorkContext workContext)
        {
            _activityLogRepository = activityLogRepository;
            _workContext = workContext;
        }

        public async Task<ActivityLog> InsertActivityAsync(string systemKeyword, string comment, BaseEntity entity = null)
        {
            // This stub inserts an entry for any keyword, unlike nopCommerce, which looks up the
            // activity type by keyword and records nothing, returning null, when that type is
            // missing or disabled.
            var activity = new ActivityLog
            {
                SystemKeyword = systemKeyword,
                Comment = comment,
                EntityId = entity?.Id,
                EntityName = entity?.GetType().Name,
                CustomerId = (await _workContext.GetCurrentCustomerAsync()).Id,
                CreatedOnUtc = DateTime.UtcNow
            };
            await _activityLogRepository.InsertAsync(activity);
            return activity;
        }
    }
}

namespace Nop.Services.Messages
{
    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    /// <summary>Keeps the notices in TempData, as "type|html" lines, until a page shows them</summary>
    public class NotificationService : INotificationService
    {
        public const string TempDataKey = "nop.notifications";

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ITempDataDictionaryFactory _tempDataDictionaryFactory;

        public NotificationService(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataDictionaryFactory)
        {
            _httpContextAccessor = httpContextAccessor;
            _tempDataDictionaryFactory = tempDataDictionaryFactory;
        }

        private void Add(string type, string message, bool encode)
        {
            var tempData = _tempDataDictionaryFactory.GetTempData(_httpContextAccessor.HttpContext);
            var html = (encode ? WebUtility.HtmlEncode(message) : message)?.Replace('\n', ' ');
            // This stub appends text lines, with line breaks turned into spaces so that each
            // notice stays on one line, unlike nopCommerce, which keeps the notices as a JSON list
            // in TempData.
            tempData[TempDataKey] = tempData.Peek(TempDataKey) + $"{type}|{html}\n";
        }

        public void SuccessNotification(string message, bool encode = true) => Add("success", message, encode);

        public void ErrorNotification(string message, bool encode = true) => Add("error", message, encode);
    }

    public class Token
    {
        public Token(string key, object value, bool neverHtmlEncoded = false)
        {
            Key = key;
            Value = value;
            NeverHtmlEncoded = neverHtmlEncoded;
        }

        public string Key { get; }
        public object Value { get; }
        public bool NeverHtmlEncoded { get; }
    }

    public interface ITokenizer
    {
        string Replace(string template, IEnumerable<Token> tokens, bool htmlEncode);
    }

    /// <summary>Replaces each %Key% with the token's value</summary>
    public class Tokenizer : ITokenizer
    {
        /// <summary>
        /// This stub matches keys by exact case and evaluates no %if ... endif% blocks, unlike
        /// nopCommerce's Tokenizer, which handles those conditional blocks.
        /// </summary>
        public string Replace(string template, IEnumerable<Token> tokens, bool htmlEncode)
        {
            if (string.IsNullOrEmpty(template))
                return template;
            foreach (var token in tokens)
            {
                var value = token.Value?.ToString() ?? "";
                template = template.Replace($"%{token.Key}%", htmlEncode && !token.NeverHtmlEncoded ? WebUtility.HtmlEncode(value) : value);
            }
            return template;
        }
    }

    public interface IMessageTokenProvider
    {
        Task AddStoreTokensAsync(IList<Token> tokens, Store store, EmailAccount emailAccount);
        Task AddCustomerTokensAsync(IList<Token> tokens, Customer customer);
        Task AddProductTokensAsync(IList<Token> tokens, Product product, int languageId);
    }

    public class MessageTokenProvider : IMessageTokenProvider
    {
        private readonly ICustomerService _customerService;
        private readonly ILocalizationService _localizationService;

        public MessageTokenProvider(ICustomerService customerService, ILocalizationService localizationService)
        {
            _customerService = customerService;
            _localizationService = localizationService;
        }

        public Task AddStoreTokensAsync(IList<Token> tokens, Store store, EmailAccount emailAccount)
        {
            // This stub adds only a few of the store tokens that nopCommerce adds.
            tokens.Add(new Token("Store.Name", store.Name));
            tokens.Add(new Token("Store.URL", store.Url, true));
            tokens.Add(new Token("Store.Email", emailAccount?.Email));
            return Task.CompletedTask;
        }

        public async Task AddCustomerTokensAsync(IList<Token> tokens, Customer customer)
        {
            tokens.Add(new Token("Customer.Email", customer.Email));
            tokens.Add(new Token("Customer.FullName", await _customerService.GetCustomerFullNameAsync(customer)));
        }

        /// <summary>
        /// This stub adds only the ID and localized name, unlike nopCommerce, which also adds
        /// tokens such as the SKU, short description and product URL.
        /// </summary>
        public async Task AddProductTokensAsync(IList<Token> tokens, Product product, int languageId)
        {
            tokens.Add(new Token("Product.ID", product.Id));
            tokens.Add(new Token("Product.Name", await _localizationService.GetLocalizedAsync(product, x => x.Name, languageId)));
        }
    }

    public interface IMessageTemplateService
    {
        Task<IList<MessageTemplate>> GetMessageTemplatesByNameAsync(string messageTemplateName, int? storeId = null);
        Task InsertMessageTemplateAsync(MessageTemplate messageTemplate);
        Task DeleteMessageTemplateAsync(MessageTemplate messageTemplate);
    }

    /// <summary>The stand-in keeps no store mappings: a template serves every store</summary>
    public class MessageTemplateService : IMessageTemplateService
    {
        private readonly IRepository<MessageTemplate> _messageTemplateRepository;

        public MessageTemplateService(IRepository<MessageTemplate> messageTemplateRepository)
        {
            _messageTemplateRepository = messageTemplateRepository;
        }

        public async Task<IList<MessageTemplate>> GetMessageTemplatesByNameAsync(string messageTemplateName, int? storeId = null) =>
            await _messageTemplateRepository.Table.Where(template => template.Name == messageTemplateName).OrderBy(template => template.Id).ToListAsync();

        public Task InsertMessageTemplateAsync(MessageTemplate messageTemplate) => _messageTemplateRepository.InsertAsync(messageTemplate);

        public Task DeleteMessageTemplateAsync(MessageTemplate messageTemplate) => _messageTemplateRepository.DeleteAsync(messageTemplate);
    }

    public interface IEmailAccountService
    {
        Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId);
        Task<IList<EmailAccount>> GetAllEmailAccountsAsync();
    }

    public class EmailAccountService : IEmailAccountService
    {
        private readonly IRepository<EmailAccount> _emailAccountRepository;

        public EmailAccountService(IRepository<EmailAccount> emailAccountRepository)
        {
            _emailAccountRepository = emailAccountRepository;
        }

        public Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId) => _emailAccountRepository.GetByIdAsync(emailAccountId);

        public async Task<IList<EmailAccount>> GetAllEmailAccountsAsync() =>
            await _emailAccountRepository.Table.OrderBy(account => account.Id).ToListAsync();
    }

    public interface IQueuedEmailService
    {
        Task InsertQueuedEmailAsync(QueuedEmail queuedEmail);
    }

    public class QueuedEmailService : IQueuedEmailService
    {
        private readonly IRepository<QueuedEmail> _queuedEmailRepository;

        public QueuedEmailService(IRepository<QueuedEmail> queuedEmailRepository)
        {
            _queuedEmailRepository = queuedEmailRepository;
        }

        public Task InsertQueuedEmailAsync(QueuedEmail queuedEmail) => _queuedEmailRepository.InsertAsync(queuedEmail);
    }

    public interface IWorkflowMessageService
    {
        Task<IList<int>> SendProductEmailAFriendMessageAsync(Customer customer, int languageId, Product product, string customerEmail, string friendsEmail, string personalMessage);
    }

    public class WorkflowMessageService : IWorkflowMessageService
    {
        private readonly IEmailAccountService _emailAccountService;
        private readonly IQueuedEmailService _queuedEmailService;
        private readonly EmailAccountSettings _emailAccountSettings;

        public WorkflowMessageService(IEmailAccountService emailAccountService, IQueuedEmailService queuedEmailService, EmailAccountSettings emailAccountSettings)
        {
            _emailAccountService = emailAccountService;
            _queuedEmailService = queuedEmailService;
            _emailAccountSettings = emailAccountSettings;
        }

        /// <summary>The host's plain e-mail to a friend: the product's name and the personal message</summary>
        public async Task<IList<int>> SendProductEmailAFriendMessageAsync(Customer customer, int languageId, Product product, string customerEmail, string friendsEmail, string personalMessage)
        {
            // This stub ignores the customer and languageId and reads no template, unlike
            // nopCommerce, which builds this e-mail from the store's active email-a-friend
            // templates, fills tokens, publishes MessageTokensAddedEvent and queues one e-mail per
            // template.
            var emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(_emailAccountSettings.DefaultEmailAccountId)
                ?? (await _emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();
            if (emailAccount == null)
                return new List<int>();

            var email = new QueuedEmail
            {
                Priority = QueuedEmailPriority.High,
                From = emailAccount.Email,
                FromName = emailAccount.DisplayName,
                To = friendsEmail,
                ReplyTo = customerEmail,
                Subject = product.Name,
                Body = personalMessage,
                CreatedOnUtc = DateTime.UtcNow,
                EmailAccountId = emailAccount.Id
            };
            await _queuedEmailService.InsertQueuedEmailAsync(email);
            return new List<int> { email.Id };
        }
    }

    public static class EventPublisherExtensions
    {
        public static Task MessageTokensAddedAsync<TToken>(this IEventPublisher eventPublisher, MessageTemplate message, IList<TToken> tokens) =>
            eventPublisher.PublishAsync(new MessageTokensAddedEvent<TToken>(message, tokens));
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    /// <summary>Hands each event to every consumer registered for it</summary>
    public class EventPublisher : IEventPublisher
    {
        private readonly IServiceProvider _serviceProvider;

        public EventPublisher(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            // In this stub, a consumer that throws stops the loop and the exception reaches the
            // caller, unlike nopCommerce's publisher, which catches and logs each consumer's error
            // and goes on to the next consumer.
            foreach (var consumer in _serviceProvider.GetServices<IConsumer<TEvent>>())
                await consumer.HandleEventAsync(@event);
        }
    }
}

namespace Nop.Services.Plugins
{
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
    }

    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
        Task UpdateAsync(string currentVersion, string targetVersion);
    }

    public abstract class BasePlugin : IPlugin
    {
        public PluginDescriptor PluginDescriptor { get; set; }

        public virtual string GetConfigurationPageUrl() => null;

        public virtual Task InstallAsync() => Task.CompletedTask;

        public virtual Task UninstallAsync() => Task.CompletedTask;

        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : Plugins.IPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        Type GetWidgetViewComponent(string widgetZone);
        bool HideInWidgetList { get; }
    }
}

namespace Nop.Services.ScheduleTasks
{
    public interface IScheduleTask
    {
        Task ExecuteAsync();
    }

    public interface IScheduleTaskService
    {
        Task<ScheduleTask> GetTaskByTypeAsync(string type);
        Task InsertTaskAsync(ScheduleTask task);
        Task DeleteTaskAsync(ScheduleTask task);
    }

    public class ScheduleTaskService : IScheduleTaskService
    {
        private readonly IRepository<ScheduleTask> _taskRepository;

        public ScheduleTaskService(IRepository<ScheduleTask> taskRepository)
        {
            _taskRepository = taskRepository;
        }

        public async Task<ScheduleTask> GetTaskByTypeAsync(string type) =>
            string.IsNullOrWhiteSpace(type) ? null : await _taskRepository.Table.FirstOrDefaultAsync(task => task.Type == type);

        public Task InsertTaskAsync(ScheduleTask task) => _taskRepository.InsertAsync(task);

        public Task DeleteTaskAsync(ScheduleTask task) => _taskRepository.DeleteAsync(task);
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermissionProvider
    {
        public static PermissionRecord ManageCustomers => new() { SystemName = nameof(ManageCustomers) };
        public static PermissionRecord ManageProducts => new() { SystemName = nameof(ManageProducts) };
    }

    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(PermissionRecord permission);
    }

    /// <summary>Every permission is the current customer's admin flag</summary>
    public class PermissionService : IPermissionService
    {
        private readonly IWorkContext _workContext;

        public PermissionService(IWorkContext workContext)
        {
            _workContext = workContext;
        }

        public async Task<bool> AuthorizeAsync(PermissionRecord permission) => (await _workContext.GetCurrentCustomerAsync()).IsAdmin;
    }
}

namespace Nop.Services.Helpers
{
    public interface IDateTimeHelper
    {
        Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind);
        DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone);
        Task<TimeZoneInfo> GetCurrentTimeZoneAsync();
    }

    /// <summary>The stand-in keeps no time zone per customer: users see the server's time zone</summary>
    public class DateTimeHelper : IDateTimeHelper
    {
        public Task<TimeZoneInfo> GetCurrentTimeZoneAsync() => Task.FromResult(TimeZoneInfo.Local);

        public DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone) =>
            TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone);

        public async Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind) =>
            TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(dt, sourceDateTimeKind), await GetCurrentTimeZoneAsync());
    }
}

namespace Nop.Services.Html
{
    public interface IHtmlFormatter
    {
        string FormatText(string text, bool stripTags, bool convertPlainTextToHtml, bool allowHtml, bool allowBBCode, bool resolveLinks, bool addNoFollowTag);
    }

    /// <summary>Strips tags, encodes HTML and turns line breaks into br; BB codes and links are left as text</summary>
    public class HtmlFormatter : IHtmlFormatter
    {
        public string FormatText(string text, bool stripTags, bool convertPlainTextToHtml, bool allowHtml, bool allowBBCode, bool resolveLinks, bool addNoFollowTag)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            if (stripTags)
                text = Regex.Replace(text, "<[^>]*>", "");
            if (!allowHtml)
                text = WebUtility.HtmlEncode(text);
            if (convertPlainTextToHtml)
                text = text.Replace("\r\n", "<br />").Replace("\n", "<br />");
            return text;
        }
    }
}

namespace Nop.Services.Seo
{
    public interface IUrlRecordService
    {
        Task<string> GetSeNameAsync<T>(T entity) where T : BaseEntity;
    }

    public class UrlRecordService : IUrlRecordService
    {
        private readonly IRepository<UrlRecord> _urlRecordRepository;

        public UrlRecordService(IRepository<UrlRecord> urlRecordRepository)
        {
            _urlRecordRepository = urlRecordRepository;
        }

        public async Task<string> GetSeNameAsync<T>(T entity) where T : BaseEntity
        {
            var entityName = typeof(T).Name;
            // This stub's UrlRecord has no IsActive or LanguageId, so the first matching row wins,
            // unlike nopCommerce, which picks the active slug for the requested language.
            var record = await _urlRecordRepository.Table.FirstOrDefaultAsync(r => r.EntityName == entityName && r.EntityId == entity.Id);
            return record?.Slug ?? "";
        }
    }
}
