using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Referral.ProductRewards.Data
{
    /// <summary>
    /// Represents a product reward mapping configuration
    /// </summary>
    public class ProductRewardBuilder : NopEntityBuilder<ProductReward>
    {
        /// <summary>
        /// Apply entity configuration
        /// </summary>
        /// <param name="table">Create table expression builder</param>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table.WithColumn(nameof(ProductReward.ReferralEmail)).AsString(400).NotNullable();
        }
    }
}
