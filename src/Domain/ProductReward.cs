/*
 * Entity for one reward record that ties a customer, product, store, order and referral email to a
 * point amount and a status.
 */
using Nop.Core;
using System;

namespace MelveVo.Plugin.Referral.ProductRewards.Domain
{
    public class ProductReward : BaseEntity
    {
        public int CustomerId { get; set; }
        public int ProductId { get; set; }
        public int StoreId { get; set; }
        public string ReferralEmail { get; set; }
        public int OrderId { get; set; }
        public int Points { get; set; }
        public int ProductRewardStatusId { get; set; }
        /// <summary>
        /// Plain casts in both directions, so an id with no matching enum member still round-trips
        /// unchanged.
        /// </summary>
        public ProductRewardStatus ProductRewardStatus { get => (ProductRewardStatus)ProductRewardStatusId; set => ProductRewardStatusId = (int)value; }
        public DateTime CreatedOnUtc { get; set; }
    }
}
