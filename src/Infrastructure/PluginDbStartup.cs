using FluentValidation;
using MelveVo.Plugin.Referral.ProductRewards.Factories.Admin;
using MelveVo.Plugin.Referral.ProductRewards.Models;
using MelveVo.Plugin.Referral.ProductRewards.Services;
using MelveVo.Plugin.Referral.ProductRewards.Validator;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Referral.ProductRewards.Infrastructure
{
    /// <summary>
    /// Represents object for the configuring DI container on application startup here
    /// DI: https://docs.microsoft.com/en-us/aspnet/core/fundamentals/dependency-injection
    /// </summary>
    public class PluginDbStartup : INopStartup
    {
        /// <summary>
        /// Add and configure any of the middleware
        /// </summary>
        /// <param name="services">Collection of service descriptors</param>
        /// <param name="configuration">Configuration of the application</param>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddTransient<IValidator<ProductEmailAReferralModel>, ProductEmailAReferralValidator>();
            services.AddScoped<IProductRewardsModelFactory, ProductRewardsModelFactory>();
            services.AddScoped<IProductRewardsService, ProductRewardsService>();
        }

        /// <summary>
        /// Configure the using of added middleware
        /// </summary>
        /// <param name="application">Builder for configuring an application's request pipeline</param>
        public void Configure(IApplicationBuilder application)
        {
        }

        /// <summary>
        /// Gets order of this startup configuration implementation
        /// </summary>
        public int Order => 11;
    }
}
