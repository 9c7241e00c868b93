/*
 * Maps the ParticularProduct entity to its table in the plugin's object context, keyed by Id, then
 * runs the base NopEntityTypeConfiguration setup.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Referral.ProductRewards.Data
{
    public class ParticularProductMap : NopEntityTypeConfiguration<ParticularProduct>
    {
        public override void Configure(EntityTypeBuilder<ParticularProduct> builder)
        {
            builder.ToTable(ProductRewardsDefaults.ParticularProductTable, ProductRewardsDefaults.ObjectContext);
            builder.HasKey(pp => pp.Id);

            base.Configure(builder);
        }
    }
}
