using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Referral.ProductRewards.Data
{
    /// <summary>
    /// Represents a particular product mapping configuration
    /// </summary>
    public class ParticularProductBuilder : NopEntityBuilder<ParticularProduct>
    {
        /// <summary>
        /// Apply entity configuration
        /// </summary>
        /// <param name="table">Create table expression builder</param>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table
                .WithColumn(nameof(ParticularProduct.ProductId)).AsInt32()
                .WithColumn(nameof(ParticularProduct.StoreId)).AsInt32();
        }
    }
}
