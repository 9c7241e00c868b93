/*
 * Builds referral texts and emails for a product reward in nopCommerce. Each method resolves its
 * services from EngineContext when called, then loads the reward's store and customer, and for the
 * first two methods also its product. If any of them is absent, or the product is deleted or
 * unpublished, the method stops quietly. Otherwise it collects tokens from IMessageTokenProvider,
 * adds its own referral tokens, and either returns the tokenized text or renders a localized
 * message template into a QueuedEmail and inserts it into the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using Nop.Core;
using Nop.Core.Domain.Messages;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Stores;
using Nop.Services.Seo;

namespace MelveVo.Plugin.Referral.ProductRewards.Services;

/// <summary>
/// These are extension methods on IWorkflowMessageService, so callers invoke them next to the
/// built-in send methods. A static class has no constructor to inject into, which is why every
/// dependency is resolved per call.
/// </summary>
public static class WorkflowMessageServiceExtensions
{


    /// <summary>
    /// Replaces tokens in a message supplied by the caller rather than in a stored template. An
    /// empty string comes back both when the reward's product, store or customer can't be used and
    /// when the input message is empty, so callers can't tell these cases apart.
    /// </summary>
    public static async Task<string> GetSolicitationMesageAsync(this IWorkflowMessageService workflowMessageService, string solicitationMessage , int languageId, ProductReward productReward)
    {
        var messageTokenProvider = EngineContext.Current.Resolve<IMessageTokenProvider>();
        var emailAccountService = EngineContext.Current.Resolve<IEmailAccountService>();
        var emailAccountSettings = EngineContext.Current.Resolve<EmailAccountSettings>();
        var storeService = EngineContext.Current.Resolve<IStoreService>();
        var customerService = EngineContext.Current.Resolve<ICustomerService>();
        var tokenizer = EngineContext.Current.Resolve<ITokenizer>();
        var productService = EngineContext.Current.Resolve<IProductService>();
        var urlRecordService = EngineContext.Current.Resolve<IUrlRecordService>();

        var product = await productService.GetProductByIdAsync(productReward.ProductId);
        // A deleted or unpublished product yields no text, so no quick-buy link is built for a
        // product the shop no longer offers.
        if (product is null || product.Deleted || !product.Published)
        {
            return "";
        }

        var store = await storeService.GetStoreByIdAsync(productReward.StoreId);
        if (store is null)
        {
            return "";
        }

        var customer = await customerService.GetCustomerByIdAsync(productReward.CustomerId);
        if (customer is null)
        {
            return "";
        }
        // Only the default account and then the first account are tried here, because there is no
        // template whose own account could be preferred. The result can still be null when no
        // email accounts exist.
        var emailAccount = await emailAccountService.GetEmailAccountByIdAsync(emailAccountSettings.DefaultEmailAccountId)
                                   ?? (await emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();

        var tokens = new List<Token>();
        await messageTokenProvider.AddStoreTokensAsync(tokens, store, emailAccount);
        await messageTokenProvider.AddCustomerTokensAsync(tokens, customer);
        await messageTokenProvider.AddProductTokensAsync(tokens, product, languageId);
        // The CustomerReferral token carries the referring customer's email address, which lets
        // the message show who is recommending the product.
        tokens.Add(new Token("CustomerReferral", customer.Email));
        await messageTokenProvider.AddProductRewardTokensAsync(tokens, productReward);

        // The SE name is appended straight after store.Url with no separator added, so the store
        // URL must end with a slash. For example, store URL "S/", SE name "blue-shirt" and reward
        // Id 42 give "S/blue-shirt?RFpr=42".
        var quickBuyUrl = $"{store.Url}{await urlRecordService.GetSeNameAsync(product)}?RFpr={productReward.Id}";

        // The third argument marks the token as never HTML-encoded. The ampersands and query
        // string in the link then survive the encoding applied to the other tokens.
        tokens.Add(new Token("Referral.QuickBuyUrl", quickBuyUrl, true));

        // Passing true HTML-encodes every token value except those flagged as never encoded, such
        // as the quick-buy URL.
        return tokenizer.Replace(solicitationMessage, tokens, true);
    }


    /// <summary>
    /// Queues the referral email at High priority. It goes to the reward's ReferralEmail, while the
    /// customerEmail argument only fills the ReferralMail token. Nothing is queued when the reward
    /// is null, the template is missing or inactive, or the product, store or customer can't be
    /// used.
    /// </summary>
    public static async Task SendProductEmailAReferralMessageAsync(this IWorkflowMessageService workflowMessageService, ProductReward productReward, int languageId, string customerEmail, string personalMessage)
    {
        if (productReward == null)
            return;

        var messageTokenProvider = EngineContext.Current.Resolve<IMessageTokenProvider>();
        var messageTemplateService = EngineContext.Current.Resolve<IMessageTemplateService>();
        var emailAccountService = EngineContext.Current.Resolve<IEmailAccountService>();
        var emailAccountSettings = EngineContext.Current.Resolve<EmailAccountSettings>();
        var storeService = EngineContext.Current.Resolve<IStoreService>();
        var customerService = EngineContext.Current.Resolve<ICustomerService>();
        var tokenizer = EngineContext.Current.Resolve<ITokenizer>();
        var queuedEmailService = EngineContext.Current.Resolve<IQueuedEmailService>();
        var productService = EngineContext.Current.Resolve<IProductService>();
        var eventPublisher = EngineContext.Current.Resolve<IEventPublisher>();
        var urlRecordService = EngineContext.Current.Resolve<IUrlRecordService>();
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();

        // Templates are looked up by system name within the reward's store, and the first match is
        // used.
        var messageTemplates = await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplateReferralMessage.SystemName, productReward.StoreId);
        var messageTemplate = messageTemplates.FirstOrDefault();

        // Check if template exists and is active
        if (messageTemplate == null || !messageTemplate.IsActive)
        {
            return;
        }


        var product = await productService.GetProductByIdAsync(productReward.ProductId);

        if (product is null || product.Deleted || !product.Published)
        {
            return;
        }

        var store = await storeService.GetStoreByIdAsync(productReward.StoreId);
        if (store is null)
        {
            return;
        }

        var customer = await customerService.GetCustomerByIdAsync(productReward.CustomerId);
        if (customer is null)
        {
            return;
        }

        // The sending account can be localized per language on the template, so each language can
        // send from a different account.
        var emailAccountId = await localizationService.GetLocalizedAsync(messageTemplate, mt => mt.EmailAccountId, languageId);

        // The fallbacks run in order: the template's localized account, then the configured
        // default account, then the first account found.
        var emailAccount = await emailAccountService.GetEmailAccountByIdAsync(emailAccountId)
                                   ?? await emailAccountService.GetEmailAccountByIdAsync(emailAccountSettings.DefaultEmailAccountId)
                                   ?? (await emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();

        var tokens = new List<Token>();
        await messageTokenProvider.AddStoreTokensAsync(tokens, store, emailAccount);
        await messageTokenProvider.AddCustomerTokensAsync(tokens, customer);
        await messageTokenProvider.AddProductTokensAsync(tokens, product, languageId);
        tokens.Add(new Token("CustomerPersonalMessage", personalMessage));
        tokens.Add(new Token("ReferralMail", customerEmail));
        await messageTokenProvider.AddProductRewardTokensAsync(tokens, productReward);
        var quickBuyUrl = $"{store.Url}{await urlRecordService.GetSeNameAsync(product)}?RFpr={productReward.Id}";

        tokens.Add(new Token("Referral.QuickBuyUrl", quickBuyUrl, true));


        // Publishing MessageTokensAdded lets event consumers add or change tokens. It must run
        // after all tokens are collected and before any Replace call, or their changes would not
        // reach the email.
        await eventPublisher.MessageTokensAddedAsync(messageTemplate, tokens);

        // The recipient comes from the reward itself, and no display name is set for it.
        var toEmail = productReward.ReferralEmail;
        var toName = "";

        // BCC, subject and body are each localized for the requested language in the same way as
        // the account.
        var bccEmailAddresses = await localizationService.GetLocalizedAsync(messageTemplate, mt => mt.BccEmailAddresses, languageId);
        var subject = await localizationService.GetLocalizedAsync(messageTemplate, mt => mt.Subject, languageId);
        var body = await localizationService.GetLocalizedAsync(messageTemplate, mt => mt.Body, languageId);

        // The subject is plain text, so its tokens are not HTML-encoded. The body is HTML, so its
        // tokens are.
        var subjectReplaced = tokenizer.Replace(subject, tokens, false);
        var bodyReplaced = tokenizer.Replace(body, tokens, true);

        // The email is only stored here and goes out later through the platform's queued-email
        // processing. AttachedDownloadId carries over any attachment configured on the template.
        var email = new QueuedEmail
        {
            Priority = QueuedEmailPriority.High,
            From = emailAccount.Email,
            FromName = emailAccount.DisplayName,
            To = toEmail,
            ToName = toName,
            ReplyTo = null,
            ReplyToName = null,
            CC = string.Empty,
            Bcc = bccEmailAddresses,
            Subject = subjectReplaced,
            Body = bodyReplaced,
            AttachmentFilePath = null,
            AttachmentFileName = null,
            AttachedDownloadId = messageTemplate.AttachedDownloadId,
            CreatedOnUtc = DateTime.UtcNow,
            EmailAccountId = emailAccount.Id
        };

        await queuedEmailService.InsertQueuedEmailAsync(email);
    }

    /// <summary>
    /// Sends a notification about the reward to the reward's own customer, using whichever template
    /// system name the caller passes. It adds no product or quick-buy tokens and publishes no token
    /// event, so templates used here can only reference store, customer and reward tokens.
    /// </summary>
    public static async Task SendProductRewardNotificationsAsync(this IWorkflowMessageService workflowMessageService, ProductReward productReward, string messageTemplateSystemName)
    {
        var messageTokenProvider = EngineContext.Current.Resolve<IMessageTokenProvider>();
        var messageTemplateService = EngineContext.Current.Resolve<IMessageTemplateService>();
        var emailAccountService = EngineContext.Current.Resolve<IEmailAccountService>();
        var emailAccountSettings = EngineContext.Current.Resolve<EmailAccountSettings>();
        var storeService = EngineContext.Current.Resolve<IStoreService>();
        var tokenizer = EngineContext.Current.Resolve<ITokenizer>();
        var queuedEmailService = EngineContext.Current.Resolve<IQueuedEmailService>();
        var customerService = EngineContext.Current.Resolve<ICustomerService>();
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        var genericAttributeService = EngineContext.Current.Resolve<IGenericAttributeService>();

        var messageTemplates = await messageTemplateService.GetMessageTemplatesByNameAsync(messageTemplateSystemName, productReward.StoreId);
        var messageTemplate = messageTemplates.FirstOrDefault();

        // Check if template exists and is active
        if (messageTemplate == null || !messageTemplate.IsActive)
        {
            return;
        }

        var customer = await customerService.GetCustomerByIdAsync(productReward.CustomerId);
        if (customer is null)
        {
            return;
        }

        // The language is taken from the customer's saved preference, which is why this method has
        // no language parameter.
        var languageId = customer.LanguageId;

        var store = await storeService.GetStoreByIdAsync(productReward.StoreId);
        if (store is null)
        {
            return;
        }

        var emailAccountId = await localizationService.GetLocalizedAsync(messageTemplate, mt => mt.EmailAccountId, languageId);

        var emailAccount = await emailAccountService.GetEmailAccountByIdAsync(emailAccountId)
                           ?? await emailAccountService.GetEmailAccountByIdAsync(emailAccountSettings.DefaultEmailAccountId)
                           ?? (await emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();

        var tokens = new List<Token>();
        await messageTokenProvider.AddStoreTokensAsync(tokens, store, emailAccount);
        await messageTokenProvider.AddCustomerTokensAsync(tokens, customer);
        await messageTokenProvider.AddProductRewardTokensAsync(tokens, productReward);

        // The customer is both the recipient and the subject of the customer tokens, and their
        // full name is used as the display name.
        var toEmail = customer.Email;
        var toName = await customerService.GetCustomerFullNameAsync(customer);
        var bccEmailAddresses = await localizationService.GetLocalizedAsync(messageTemplate, mt => mt.BccEmailAddresses, languageId);
        var subject = await localizationService.GetLocalizedAsync(messageTemplate, mt => mt.Subject, languageId);
        var body = await localizationService.GetLocalizedAsync(messageTemplate, mt => mt.Body, languageId);

        var subjectReplaced = tokenizer.Replace(subject, tokens, false);
        var bodyReplaced = tokenizer.Replace(body, tokens, true);

        // Low priority separates these notifications from the High-priority referral emails queued
        // above.
        var email = new QueuedEmail
        {
            Priority = QueuedEmailPriority.Low,
            From = emailAccount.Email,
            FromName = emailAccount.DisplayName,
            To = toEmail,
            ToName = toName,
            ReplyTo = null,
            ReplyToName = null,
            CC = string.Empty,
            Bcc = bccEmailAddresses,
            Subject = subjectReplaced,
            Body = bodyReplaced,
            AttachmentFilePath = null,
            AttachmentFileName = null,
            AttachedDownloadId = messageTemplate.AttachedDownloadId,
            CreatedOnUtc = DateTime.UtcNow,
            EmailAccountId = emailAccount.Id
        };
        await queuedEmailService.InsertQueuedEmailAsync(email);
    }
}
