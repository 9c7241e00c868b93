/*
 * Cache keys used by the plugin: one for resolved theme view paths and one for the widget model,
 * which is grouped under the ProductRewards_Pattern_Key prefix.
 */
using Nop.Core.Caching;

namespace MelveVo.Plugin.Referral.ProductRewards.Infrastructure.Cache
{
    public class ModelCacheEventConsumer
    {
        public static CacheKey THEMES_PATH_CacheKey => new CacheKey("Nop.plugins.frswidget.themesPath.{0}.{1}");

        public static CacheKey ProductRewards_Widget_CacheKey => new CacheKey("Nop.plugins.referral.productrewards.widget({0})", ProductRewards_Pattern_Key);
        public static string ProductRewards_Pattern_Key = "Nop.plugins.referral.productrewards.widget";
    }
}
