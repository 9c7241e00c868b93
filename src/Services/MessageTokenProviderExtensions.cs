/*
 * Extends the nopCommerce message token provider with the reward-specific tokens used by the
 * plugin's email templates. It adds the friend's email, the point count and a discount coupon
 * code, taking the code from the discount set in the reward's store settings.
 */
using Nop.Core.Domain.Discounts;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Discounts;
using Nop.Services.Messages;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ProductRewards.Domain;

namespace MelveVo.Plugin.Referral.ProductRewards.Services
{
    public static class MessageTokenProviderExtensions
    {

        /// <summary>
        /// Add product reward tokens
        /// </summary>
        /// <param name="tokens">Tokens</param>
        /// <param name="productReward">Product reward</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public static async Task AddProductRewardTokensAsync(this IMessageTokenProvider messageTokenProvider, IList<Token> tokens, ProductReward productReward)
        {

            // A static extension method cannot receive constructor injection, so the services are
            // resolved from the engine container on each call.
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var discountService = EngineContext.Current.Resolve<IDiscountService>();



            tokens.Add(new Token("Product.FriendEmail", productReward.ReferralEmail));
            tokens.Add(new Token("Product.Points", productReward.Points.ToString()));


            // Settings are loaded for the reward's own store, so each store can point to a
            // different discount.
            var productRewardsSettings = settingService.LoadSetting<ProductRewardsSettings>(productReward.StoreId);
            var couponCode = "";
            // A DiscountID of zero skips the database lookup, and the coupon code stays empty.
            if (productRewardsSettings.DiscountID != 0)
            {
                var discount = await discountService.GetDiscountByIdAsync(productRewardsSettings.DiscountID);
                // Only a discount that exists, requires a coupon, and has a non-blank code
                // supplies a value; with DiscountID 5 but RequiresCouponCode false, the token is
                // still empty.
                if (discount != null && discount.RequiresCouponCode && !string.IsNullOrWhiteSpace(discount.CouponCode))
                {
                    couponCode = discount.CouponCode;
                }
            }

            // Added in every case, so templates using %Product.Discount% never keep the raw
            // placeholder.
            tokens.Add(new Token("Product.Discount", couponCode));
        }
    }

}
