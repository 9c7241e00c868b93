/*
 * Maps ProductReward to its table in the plugin's object context, keyed by Id, and caps
 * ReferralEmail at 400 characters before the base configuration runs.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Referral.ProductRewards.Data
{
    public class ProductRewardMap : NopEntityTypeConfiguration<ProductReward>
    {
        public override void Configure(EntityTypeBuilder<ProductReward> builder)
        {
            builder.ToTable(ProductRewardsDefaults.ProductRewardTable, ProductRewardsDefaults.ObjectContext);
            builder.HasKey(pr => pr.Id);

            builder.Property(pr => pr.ReferralEmail).HasMaxLength(400);

            base.Configure(builder);
        }
    }
}
