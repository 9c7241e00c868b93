/*
 * Maps the plugin's two entity types to custom table names; no column names are overridden.
 */
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using Nop.Data.Mapping;
using System;
using System.Collections.Generic;

namespace MelveVo.Plugin.Referral.ProductRewards.Data
{
    public class BaseNameCompatibility : INameCompatibility
    {
        /// <summary>
        /// This dictionary is built anew on every read, and SchemaMigration's DropTable hardcodes
        /// the same table names, so the two must change together.
        /// </summary>
        public Dictionary<Type, string> TableNames => new Dictionary<Type, string>
        {
            { typeof(ProductReward), "MelveVo_ProductReward" },
            { typeof(ParticularProduct), "MelveVo_ProductRewardpp" },
        };

        public Dictionary<(Type, string), string> ColumnName => new Dictionary<(Type, string), string>
        {
        };
    }
}
