/*
 * FluentValidation rules for the product email-a-friend form, with error texts taken from
 * localized resources.
 */
using FluentValidation;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;
using MelveVo.Plugin.Referral.ProductRewards.Models;

namespace MelveVo.Plugin.Referral.ProductRewards.Validator
{
    public class ProductEmailAReferralValidator : BaseNopValidator<ProductEmailAReferralModel>
    {
        public ProductEmailAReferralValidator(ILocalizationService localizationService)
        {
            // The friend's address must not be empty.
            RuleFor(x => x.FriendEmail).NotEmpty().WithMessageAwait(localizationService.GetResourceAsync("MelveVo.Plugin.Referral.ProductRewards.Products.EmailAFriend.FriendEmail.Required"));
            RuleFor(x => x.YourEmailAddress).NotEmpty().WithMessageAwait(localizationService.GetResourceAsync("MelveVo.Plugin.Referral.ProductRewards.Products.EmailAFriend.YourEmailAddress.Required"));
            // A second, separate chain on the sender's address checks its format, so its error is
            // reported apart from the required-field error and uses the shared Common.WrongEmail
            // text.
            RuleFor(x => x.YourEmailAddress).EmailAddress().WithMessageAwait(localizationService.GetResourceAsync("Common.WrongEmail"));
        }
    }
}
