/*
 * Entity pairing a product id with a store id, stored in MelveVo_ProductRewardpp.
 */
using Nop.Core;

namespace MelveVo.Plugin.Referral.ProductRewards.Domain
{
    public class ParticularProduct : BaseEntity
    {
        public int ProductId { get; set; }
        public int StoreId { get; set; }
    }
}
