// Stand-in for the host platform: the core types that the plug-in calls (entities base, paging, contexts,
// caching, settings marker, engine, file provider, events, mapper configuration).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AutoMapper;
using LinqToDB;
using LinqToDB.Async;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public interface IPagedList<T> : IList<T>
    {
        int PageIndex { get; }
        int PageSize { get; }
        int TotalCount { get; }
        int TotalPages { get; }
    }

    public class PagedList<T> : List<T>, IPagedList<T>
    {
        public PagedList(IEnumerable<T> items, int pageIndex, int pageSize, int totalCount) : base(items)
        {
            PageIndex = pageIndex;
            PageSize = pageSize;
            TotalCount = totalCount;
            TotalPages = (int)Math.Ceiling(totalCount / (double)pageSize);
        }

        public int PageIndex { get; }
        public int PageSize { get; }
        public int TotalCount { get; }
        public int TotalPages { get; }
    }

    public static class PagingExtensions
    {
        /// <summary>Counts the query and reads one page of it, both in the database</summary>
        public static async Task<IPagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageIndex, int pageSize)
        {
            pageIndex = Math.Max(pageIndex, 0);
            pageSize = Math.Max(pageSize, 1);
            var count = await source.CountAsync();
            var items = await source.Skip((int)Math.Min((long)pageIndex * pageSize, int.MaxValue)).Take(pageSize).ToListAsync();
            return new PagedList<T>(items, pageIndex, pageSize, count);
        }

        public static IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, Task<TResult>> selector)
        {
            return source.ToAsyncEnumerable().Select(async (TSource item, System.Threading.CancellationToken _) => await selector(item));
        }
    }

    public static class CommonHelper
    {
        private static readonly Regex _emailRegex = new(@"^[^@\s,;]+@[^@\s,;]+\.[^@\s,;]+$", RegexOptions.IgnoreCase);

        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && _emailRegex.IsMatch(email.Trim());
        }

        public static object To(string value, Type type)
        {
            if (type == typeof(List<string>))
                return (value ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }

        public static string ToText(object value)
        {
            return value switch
            {
                null => "",
                IEnumerable<string> list => string.Join(",", list),
                _ => TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value)
            };
        }
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    public interface IWorkContext
    {
        Task<Customer> GetCurrentCustomerAsync();
        Task<Language> GetWorkingLanguageAsync();
    }

    public interface IWebHelper
    {
        string GetStoreLocation(bool? useSsl = null);
        T QueryString<T>(string name);
        string GetStoreHost(bool useSsl);
    }

    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public WebHelper(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public string GetStoreHost(bool useSsl)
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            if (request == null || !request.Host.HasValue)
                return "";
            return (useSsl ? "https://" : "http://") + request.Host.Value + "/";
        }

        public string GetStoreLocation(bool? useSsl = null)
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            var host = GetStoreHost(useSsl ?? request?.IsHttps ?? false);
            return string.IsNullOrEmpty(host) ? "/" : host.TrimEnd('/') + request.PathBase + "/";
        }

        public T QueryString<T>(string name)
        {
            var value = _httpContextAccessor.HttpContext?.Request.Query[name].ToString();
            return string.IsNullOrEmpty(value) ? default : (T)CommonHelper.To(value, typeof(T));
        }
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey
    {
        public CacheKey(string key, params string[] prefixes)
        {
            Key = key;
            Prefixes = prefixes.Where(prefix => !string.IsNullOrEmpty(prefix)).ToList();
        }

        public string Key { get; }
        public List<string> Prefixes { get; }
        public int CacheTime { get; set; } = 60;
    }

    public interface IStaticCacheManager
    {
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
        Task<T> GetAsync<T>(CacheKey key, Func<T> acquire);
        Task ClearAsync();
    }

    /// <summary>In-memory cache; a key's {0}, {1}... are formatted with the parameters given</summary>
    public class MemoryCacheManager : IStaticCacheManager
    {
        private readonly MemoryCache _cache = new(new MemoryCacheOptions());

        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters)
        {
            var key = string.Format(CultureInfo.InvariantCulture, cacheKey.Key,
                cacheKeyParameters.Select(p => p is BaseEntity entity ? entity.Id : p).ToArray());
            return new CacheKey(key, cacheKey.Prefixes.ToArray()) { CacheTime = cacheKey.CacheTime };
        }

        /// <summary>
        /// Unlike nopCommerce, which bypasses the cache and just calls acquire when a key's
        /// CacheTime is zero or less, this stub always stores the value, using CacheTime as minutes
        /// of relative expiration.
        /// </summary>
        public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
        {
            if (_cache.TryGetValue(key.Key, out T value))
                return value;
            value = await acquire();
            _cache.Set(key.Key, value, TimeSpan.FromMinutes(key.CacheTime));
            return value;
        }

        public Task<T> GetAsync<T>(CacheKey key, Func<T> acquire)
        {
            return GetAsync(key, () => Task.FromResult(acquire()));
        }

        public Task ClearAsync()
        {
            _cache.Clear();
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings
    {
    }
}

namespace Nop.Core.Events
{
    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    public interface IEngine
    {
        T Resolve<T>() where T : class;
    }

    /// <summary>Resolves from the current request's services, else from one scope of the root</summary>
    public class NopEngine : IEngine
    {
        private readonly IServiceProvider _root;
        private readonly Lazy<IServiceScope> _rootScope;

        public NopEngine(IServiceProvider root)
        {
            _root = root;
            _rootScope = new Lazy<IServiceScope>(root.CreateScope);
        }

        public IServiceProvider ServiceProvider =>
            _root.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? _rootScope.Value.ServiceProvider;

        public T Resolve<T>() where T : class => ServiceProvider.GetService<T>();
    }

    public static class EngineContext
    {
        public static NopEngine Current { get; private set; }

        public static void Create(IServiceProvider root) => Current = new NopEngine(root);
    }

    public interface INopFileProvider
    {
        string MapPath(string path);
        bool FileExists(string filePath);
        string GetFileName(string path);
    }

    /// <summary>Files under the host's root folder ("~/" is that folder)</summary>
    public class NopFileProvider : INopFileProvider
    {
        private readonly string _root;

        public NopFileProvider(string root)
        {
            _root = root;
        }

        public string MapPath(string path)
        {
            path = path.Replace("~/", "").TrimStart('/').Replace('\\', '/');
            return Path.Combine(_root, path);
        }

        public bool FileExists(string filePath) => File.Exists(filePath);

        public string GetFileName(string path) => Path.GetFileName(path);
    }
}

namespace Nop.Core.Infrastructure.Mapper
{
    public interface IOrderedMapperProfile
    {
        int Order { get; }
    }

    public static class AutoMapperConfiguration
    {
        public static IMapper Mapper { get; private set; }

        public static void Init(MapperConfiguration config) => Mapper = config.CreateMapper();
    }
}
