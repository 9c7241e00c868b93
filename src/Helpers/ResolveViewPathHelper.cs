/*
 * Resolves a view file name to the first existing path in a fixed fallback order. The result is
 * cached per working theme and file name, so the file system is probed only on a cache miss.
 */
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Themes;
using System;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Referral.ProductRewards.Helpers
{
    public class ResolveViewPathHelper
    {
        public static async Task<string> GetViewPathAsync(string viewname)
        {
            return await GetThemesPathAsync(viewname + ".cshtml");
        }

        public static async Task<string> GetThemesPathAsync(string file)
        {
            // The check ignores case, so "Index.CSHTML" is kept as is while "Index" becomes
            // "Index.cshtml".
            if(!file.EndsWith(".cshtml", StringComparison.InvariantCultureIgnoreCase))
            {
                file += ".cshtml";
            }

            string currentThemeName = await EngineContext.Current.Resolve<IThemeContext>().GetWorkingThemeNameAsync();
            var staticCacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
            // The key includes the theme name, so switching themes resolves the path afresh
            // instead of reusing another theme's path.
            var cacheKey = staticCacheManager.PrepareKeyForDefaultCache(Infrastructure.Cache.ModelCacheEventConsumer.THEMES_PATH_CacheKey, currentThemeName, file);
            return await staticCacheManager.GetAsync(cacheKey, () =>
            {
                var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
                string path = "~/Themes/" + currentThemeName + @"/PluginViews/" + file;
                // Paths are tried in this order: the theme's PluginViews folder, the Plugins root,
                // then the theme folder under PluginLog.Folder. The last fallback under
                // PluginLog.Folder is returned without checking that it exists, and that unchecked
                // path is cached too.
                if (!fileProvider.FileExists(fileProvider.MapPath(path)))
                {
                    path = "~/Plugins/" + file;
                    if (!fileProvider.FileExists(fileProvider.MapPath(path)))
                    {
                        path = Logger.PluginLog.Folder + @"/Themes/" + currentThemeName + @"/PluginViews/" +file;
                        if (!fileProvider.FileExists(fileProvider.MapPath(path)))
                        {
                            path = Logger.PluginLog.Folder + @"/PluginViews/" + file;
                        }
                    }
                }
                return path;
            });
        }
    }
}
