/*
 * Serves the storefront side of a product referral scheme: a signed-in customer's list of
 * referrals they have sent, and a page for emailing a product to friends that records each
 * accepted address as a reward row. The GET form action checks that the product is live and the
 * plugin is on, and, when referrals are limited to chosen products, that this product is listed
 * for the current store or for store 0. The POST action reloads the product and collects captcha,
 * guest and per-address problems in ModelState. Only when no error was added does it insert one
 * ProductReward per accepted address and send a referral message for it. The rewards list reads
 * those rows back by customer and current store, and every view is resolved through
 * ResolveViewPathHelper under the MyProduct folder.
 */
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using MelveVo.Plugin.Referral.ProductRewards.Helpers;
using MelveVo.Plugin.Referral.ProductRewards.Logger;
using MelveVo.Plugin.Referral.ProductRewards.Models;
using MelveVo.Plugin.Referral.ProductRewards.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Html;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Seo;
using Nop.Web.Controllers;
using Nop.Web.Factories;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Models.Customer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Referral.ProductRewards.Controllers
{
    /// <summary>
    /// Every action takes the customer, store and language from the work and store contexts, not
    /// from posted data; the POST uses the posted ProductId only to reload the product.
    /// </summary>
    public class ProductRewardsController : BasePublicController
    {
        #region Fields

        private readonly IProductService _productService;
        private readonly ICustomerService _customerService;
        private readonly IProductRewardsService _productRewardsService;
        private readonly IStoreContext _storeContext;
        private readonly IWorkContext _workContext;
        private readonly ILocalizationService _localizationService;
        private readonly IUrlRecordService _urlRecordService;
        private readonly IWorkflowMessageService _workflowMessageService;
        private readonly ICustomerModelFactory _customerModelFactory;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly IHtmlFormatter _htmlFormatter;
        private readonly CaptchaSettings _captchaSettings;
        private readonly CatalogSettings _catalogSettings;
        private readonly ProductRewardsSettings _productRewardsSettings;
        /// <summary>
        /// Copied once from ProductRewardsSettings.showDebugInfo in the constructor, so later
        /// changes to the setting are not seen by this instance.
        /// </summary>
        private bool _showDebugInfo;
        /// <summary>
        /// Created directly in the constructor rather than injected; writes go through
        /// LogMessageAsync, which adds a second check of the debug flag.
        /// </summary>
        private readonly ZENDATRALogger _logger;

        #endregion

        #region Constructors Area

        public ProductRewardsController(IProductService productService,
            ICustomerService customerService,
            IProductRewardsService productRewardsService,
            IStoreContext storeContext,
            IWorkContext workContext,
            ILocalizationService localizationService,
            IUrlRecordService urlRecordService,
            IWorkflowMessageService workflowMessageService,
            ICustomerModelFactory customerModelFactory,
            IDateTimeHelper dateTimeHelper,
            IHtmlFormatter htmlFormatter,
            CaptchaSettings captchaSettings,
            CatalogSettings catalogSettings,
            ProductRewardsSettings productRewardsSettings)
        {
            _productService = productService;
            _customerService = customerService;
            _productRewardsService = productRewardsService;
            _storeContext = storeContext;
            _workContext = workContext;
            _localizationService = localizationService;
            _urlRecordService = urlRecordService;
            _workflowMessageService = workflowMessageService;
            _customerModelFactory = customerModelFactory;
            _dateTimeHelper = dateTimeHelper;
            _htmlFormatter = htmlFormatter;

            _captchaSettings = captchaSettings;
            _catalogSettings = catalogSettings;
            _productRewardsSettings = productRewardsSettings;
            // Must be assigned before the logger below is built, because the logger receives this
            // value.
            _showDebugInfo = _productRewardsSettings.showDebugInfo;
            _logger = new ZENDATRALogger(_showDebugInfo);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns a completed task when debug info is off, so callers can await it either way
        /// without touching the logger.
        /// </summary>
        private Task LogMessageAsync(string message)
        {
            if (_showDebugInfo)
                return _logger.LogMessageAsync(message);

            return Task.CompletedTask;
        }

        #endregion

        #region MyProductRewards

        [HttpsRequirement(false)]
        public async Task<IActionResult> MyProductReferrals()
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            // Guests and any other customer not in the Registered role get an authentication
            // challenge instead of the list.
            if (!await _customerService.IsRegisteredAsync(customer))
                return Challenge();

            var model = new ProductReferralModel
            {
                NavigationModel = await _customerModelFactory.PrepareCustomerNavigationModelAsync(20)
            };

            // Asks for page 0 with a near-maximal page size so all of this customer's rewards come
            // back in one page, limited to the current store, which is the store the POST stamps
            // on each row it inserts.
            var productRewards = await _productRewardsService.GetAllProductRewardsAsync(
                customerId: customer.Id,
                productRewardStatus: null,
                pageIndex: 0,
                pageSize: int.MaxValue - 1,
                storeId: (await _storeContext.GetCurrentStoreAsync()).Id);

            // One product lookup per reward row; a reward whose product no longer loads is still
            // listed, named [Unknown] and with an empty SE name.
            foreach (var item in productRewards)
            {
                var product = await _productService.GetProductByIdAsync(item.ProductId);

                model.ReferralDetails.Add(
                    new ProductReferralModel.ReferralDetailsModel
                    {
                        Id = item.Id,
                        CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(item.CreatedOnUtc, DateTimeKind.Utc),
                        ProductRewardStatus = await _localizationService.GetLocalizedEnumAsync(
                            item.ProductRewardStatus),
                        Points = item.Points,
                        ReferralEmail = item.ReferralEmail,
                        ProductId = item.ProductId,
                        ProductName = product != null
                            ? await _localizationService.GetLocalizedAsync(product, x => x.Name)
                            : "[Unknown]",
                        ProductSeName = product != null ? await _urlRecordService.GetSeNameAsync(product) : "",
                    });
            }

            return View(await ResolveViewPathHelper.GetThemesPathAsync("/MyProduct/Rewards.cshtml"), model);
        }
        #endregion

        #region EmailAFriend

        [HttpsRequirement(false)]
        public async Task<IActionResult> ProductEmailAFriend(int productId)
        {
            // Missing, deleted or unpublished products send the visitor home before any plugin
            // setting is looked at.
            var product = await _productService.GetProductByIdAsync(productId);
            if (product == null || product.Deleted || !product.Published)
                return RedirectToRoute("HomePage");

            //ReferralProgramPluginSetting
            if (!_productRewardsSettings.Enabled)
                return RedirectToAction("ProductDetails", "Product", new { productId = productId });

            var customer = await _workContext.GetCurrentCustomerAsync();
            var store = await _storeContext.GetCurrentStoreAsync();

            // When EnableForParticularProducts is on, the listed products are fetched with storeId
            // 0 and then kept here only if an entry is for store 0 or this store. For example, an
            // entry only for store 3 lets store 3 through but redirects store 5 to the normal
            // product page.
            var storeId = store.Id;
            var workingLanguage = await _workContext.GetWorkingLanguageAsync();

            //ReferralProgramPluginSetting
            if (_productRewardsSettings.EnableForParticularProducts &&
                !(await _productRewardsService.GetAllParticularProductsAsync(
                    pageIndex: 0,
                    pageSize: int.MaxValue - 1,
                    productId: productId,
                    storeId: 0)).Any(p => p.StoreId == 0 || p.StoreId == storeId))
                return RedirectToAction("ProductDetails", "Product", new { productId = productId, });

            // The sender address is prefilled from the current customer, and the page's top
            // message is the localized setting for the working language and current store.
            var model = new ProductEmailAReferralModel
            {
                ProductId = product.Id,
                ProductName = await _localizationService.GetLocalizedAsync(product, x => x.Name),
                ProductSeName = await _urlRecordService.GetSeNameAsync(product),
                YourEmailAddress = customer.Email,
                DisplayCaptcha = _captchaSettings.Enabled && _captchaSettings.ShowOnEmailProductToFriendPage,
                IsGuest = await _customerService.IsGuestAsync(customer),
                EnableReferrar = _productRewardsSettings.Enabled,

                //ReferralProgramPluginSetting
                MessageTopOfThePage = await _localizationService.GetLocalizedSettingAsync(_productRewardsSettings,
                    x => x.MessageForEmailAFriendPage, workingLanguage.Id, storeId),
            };

            // Renders the themed view, which the POST also uses to show both its success result
            // and a failed attempt.
            return View(
                    await ResolveViewPathHelper.GetThemesPathAsync("/MyProduct/ProductEmailAFriend.cshtml"),
                    model);
            
        }

        /// <summary>
        /// Runs only when the form posts a field named send-email; ValidateCaptcha fills
        /// captchaValid, which is checked below only if the captcha is enabled for this page.
        /// </summary>
        [HttpPost, ActionName("ProductEmailAFriend")]
        [FormValueRequired("send-email")]
        [ValidateCaptcha]
        public async Task<IActionResult> ProductEmailAFriendSend(ProductEmailAReferralModel model, bool captchaValid)
        {
            var product = await _productService.GetProductByIdAsync(model.ProductId);
            // Unlike the GET, a disabled plugin here sends the visitor home instead of back to the
            // product page.
            if (product == null || product.Deleted || !product.Published || !_productRewardsSettings.Enabled)
                return RedirectToRoute("HomePage");

            //validate CAPTCHA
            if (_captchaSettings.Enabled && _captchaSettings.ShowOnEmailProductToFriendPage && !captchaValid)
                ModelState.AddModelError("", await _localizationService.GetResourceAsync("Common.WrongCaptchaMessage"));

            var customer = await _workContext.GetCurrentCustomerAsync();
            var store = await _storeContext.GetCurrentStoreAsync();
            var workingLanguage = await _workContext.GetWorkingLanguageAsync();

            // Problems are only added to ModelState, not returned at once, so all of them show
            // together when the form is displayed again.
            var isGuest = await _customerService.IsGuestAsync(customer);
            if (isGuest && !_catalogSettings.AllowAnonymousUsersToEmailAFriend)
                ModelState.AddModelError("", await _localizationService.GetResourceAsync("Products.EmailAFriend.OnlyRegisteredUsers"));

            var successfulEmails = new List<string>();
            var invalidEmails = new List<string>();

            // A blank FriendEmail adds no error here; if every other check passes, the success
            // path runs with an empty address list and sends nothing.
            if (!string.IsNullOrWhiteSpace(model.FriendEmail))
            {
                // A null sender address becomes empty, so the self-address comparison below cannot
                // throw.
                var fromEmail = (model.YourEmailAddress ?? "").Trim();

                var emails = model.FriendEmail.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < emails.Length; i++)
                {
                    var email = emails[i];

                    // RemoveEmptyEntries keeps pieces such as " " between two commas, so
                    // whitespace-only entries are skipped here.
                    if (string.IsNullOrWhiteSpace(email))
                        continue;

                    var friendEmail = email.Trim();
                    // A malformed address does not add an error on its own; it is listed and
                    // reported through ErrorMessage next to the successful ones.
                    if (!CommonHelper.IsValidEmail(friendEmail))
                    {
                        invalidEmails.Add(friendEmail);
                        continue;
                    }

                    if (friendEmail.Equals(fromEmail, StringComparison.InvariantCultureIgnoreCase) || (!isGuest && friendEmail.Equals(customer.Email, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        ModelState.AddModelError("", await _localizationService.GetResourceAsync("Products.EmailAFriend.FriendsCannotBeNull"));
                        invalidEmails.Add(friendEmail);
                        continue;
                    }

                    successfulEmails.Add(friendEmail);
                }

                // Reached only when addresses were given but none was accepted, for example when
                // all were malformed.
                if (successfulEmails.Count == 0)
                    ModelState.AddModelError("", await _localizationService.GetResourceAsync("Products.EmailAFriend.FriendDoesNotExists"));
            }

            if (ModelState.IsValid)
            {
                // Display fields are rebuilt from the reloaded product, not taken from the posted
                // model.
                model.ProductId = product.Id;
                model.ProductName = await _localizationService.GetLocalizedAsync(product, x => x.Name);
                model.ProductSeName = await _urlRecordService.GetSeNameAsync(product);

                model.SuccessfullySent = true;
                // The localized success text receives the accepted addresses joined by ", " as its
                // first format argument.
                model.Result = string.Format(await _localizationService.GetResourceAsync("Products.EmailAFriend.SuccessfullySent"), string.Join(", ", successfulEmails.ToArray()));

                if (invalidEmails.Count > 0)
                {
                    // Invalid addresses are reported only on this success path; on failure the
                    // form is simply shown again.
                    model.ErrorMessage = string.Format(await _localizationService.GetResourceAsync("Products.EmailAFriend.SomeEmailsDoNotExists"), string.Join(", ", invalidEmails.ToArray()));
                }

                model.IsGuest = isGuest;
                model.EnableReferrar = _productRewardsSettings.Enabled;

                if (isGuest)
                {
                    var tempCustomer = await _customerService.GetCustomerByEmailAsync(model.YourEmailAddress);
                    if (tempCustomer != null && !await _customerService.IsRegisteredAsync(tempCustomer))
                    {
                        customer = tempCustomer;
                        isGuest = await _customerService.IsGuestAsync(customer);
                    }
                }

                //email
                foreach (var friend in successfulEmails)
                {
                    if (!_productRewardsSettings.Enabled)
                        await _workflowMessageService.SendProductEmailAFriendMessageAsync(
                            customer: customer,
                            languageId: workingLanguage.Id,
                            product: product,
                            customerEmail: model.YourEmailAddress,
                            friendsEmail: friend,
                            personalMessage: _htmlFormatter.FormatText(model
                                .PersonalMessage, false, true, false, false, false, false));
                    else
                    {
                        // Each accepted address gets its own reward row with status Sent, the
                        // current store and the time of the post; Points is not set here.
                        var productReward = new ProductReward
                        {
                            CustomerId = customer.Id,
                            ReferralEmail = friend,
                            StoreId = store.Id,
                            ProductRewardStatus = ProductRewardStatus.Sent,
                            ProductId = model.ProductId,
                            CreatedOnUtc = DateTime.UtcNow
                        };

                        // The row is inserted before the message call, so it stays stored even if
                        // sending then throws.
                        await _productRewardsService.InsertProductRewardAsync(productReward);

                        // The message call receives the saved reward itself, the posted sender
                        // address and the personal message after FormatText.
                        await _workflowMessageService
                            .SendProductEmailAReferralMessageAsync(
                            productReward,
                            languageId: workingLanguage.Id,
                            customerEmail: model.YourEmailAddress,
                            personalMessage: _htmlFormatter
                                .FormatText(model.PersonalMessage,false,true,false,false,false,false));
                    }
                }

                // When a purchase is required for referrals, a localized warning is appended after
                // the success text.
                if (_productRewardsSettings.Enabled && _productRewardsSettings.ReferringRequiredPurchase)
                {
                    model.Result += " " + await _localizationService.GetResourceAsync("ProductRewards.Access.Warning.NotLogined");
                }

                // For guests the whole Result is replaced, dropping the address list and any
                // warning appended above.
                if (isGuest)
                {
                    model.Result = await _localizationService.GetResourceAsync("ProductRewards.Access.Confirm.NotLogined");
                }

                return View(await ResolveViewPathHelper.GetThemesPathAsync("/MyProduct/ProductEmailAFriend.cshtml"), model);
            }

            //If we got this far, something failed, redisplay form
            model.ProductId = product.Id;

            // The failure path reloads the product details and the captcha flag but keeps the
            // posted addresses and message, so the visitor can correct them and resubmit.
            model.ProductName = await _localizationService.GetLocalizedAsync(product, x => x.Name);
            model.ProductSeName = await _urlRecordService.GetSeNameAsync(product);
            model.DisplayCaptcha = _captchaSettings.Enabled && _captchaSettings.ShowOnEmailProductToFriendPage;

            model.IsGuest = isGuest;
            model.EnableReferrar = _productRewardsSettings.Enabled;

            return View(
                await ResolveViewPathHelper.GetThemesPathAsync("/MyProduct/ProductEmailAFriend.cshtml"),
                model);
        }
        #endregion

    }

}
