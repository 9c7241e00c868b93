/*
 * Installation migration for the plugin's two tables. Up drops any existing tables and recreates
 * them from the entity builders, and Down only drops them.
 */
using FluentMigrator;
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Referral.ProductRewards.Data
{
    [NopMigration("2020/10/02 21:18:23:6451431", "MelveVo.ProductRewards base schema",
        MigrationProcessType.Installation)]
    public class SchemaMigration : Migration
    {
        protected IMigrationManager _migrationManager;

        #region Ctor

        public SchemaMigration(IMigrationManager migrationManager)
        {
            _migrationManager = migrationManager;
        }

        #endregion

        public override void Up()
        {
            // Dropping first lets Up rerun on a database that still holds the tables from an
            // earlier install.
            DropTable();

            Create.TableFor<ProductReward>();
            Create.TableFor<ParticularProduct>();
        }

        public override void Down()
        {
            DropTable();
        }

        private void DropTable()
        {
            // A table counts as present only if its Id column exists, and the particular-product
            // table is removed before the reward table.
            if (Schema.Table("MelveVo_ProductRewardpp")
              .Column("Id")
              .Exists())
            {
                Delete.Table("MelveVo_ProductRewardpp");
            }
            if (Schema.Table("MelveVo_ProductReward")
              .Column("Id")
              .Exists())
            {
                Delete.Table("MelveVo_ProductReward");
            }
        }
    }
}
