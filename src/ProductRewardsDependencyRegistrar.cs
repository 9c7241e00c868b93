/*
 * Registers the plugin's data context, its rewards service and its two entity repositories with
 * Autofac. The context is registered under a fixed name. Both repositories are given the
 * IDbContext resolved by that same name, so they work through the plugin's context rather than an
 * unnamed IDbContext registration.
 */
using Autofac;
using Autofac.Core;
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using MelveVo.Plugin.Referral.ProductRewards.Data;
using MelveVo.Plugin.Referral.ProductRewards.Services;
using MelveVo.Plugin.Referral.ProductRewards.Logger;
using Nop.Core.Configuration;
using Nop.Core.Data;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Data;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace MelveVo.Plugin.Referral.ProductRewards
{
    public class ProductRewardsDependencyRegistrar : IDependencyRegistrar
    {
        /// <summary>
        /// Db context name
        /// </summary>
        private const string CONTEXT_NAME = "nop_object_context_melvevo_productrewards";
        /// <summary>
        /// Register services and interfaces
        /// </summary>
        /// <param name="builder">Container builder</param>
        /// <param name="typeFinder">Type finder</param>
        /// <param name="config">Config</param>
        public void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config)
        {
            // This name must match the one passed to ResolvedParameter.ForNamed below; otherwise
            // the repositories would not receive this context.
            builder.RegisterPluginDataContext<ProductRewardsObjectContext>(CONTEXT_NAME);

            //services
            builder.RegisterType<ProductRewardsService>().As<IProductRewardsService>().InstancePerLifetimeScope();

            //data context
            builder.RegisterType<EfRepository<ProductReward>>().As<IRepository<ProductReward>>().WithParameter(ResolvedParameter.ForNamed<IDbContext>(CONTEXT_NAME)).InstancePerLifetimeScope();

            // InstancePerLifetimeScope gives one repository instance per lifetime scope, each
            // built with the named plugin context.
            builder.RegisterType<EfRepository<ParticularProduct>>().As<IRepository<ParticularProduct>>().WithParameter(ResolvedParameter.ForNamed<IDbContext>(CONTEXT_NAME)).InstancePerLifetimeScope();
            // TestDataPlugin is registered as its own concrete type, with a single instance shared
            // by the whole container.
            builder.RegisterType<TestDataPlugin>().As<TestDataPlugin>().SingleInstance();

        }
        /// <summary>
        /// Order of this dependency registrar implementation
        /// </summary>
        public int Order => 10;
    }
}
