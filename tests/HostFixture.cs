/*
 * Starts the example host once in an in-process test server on a SQLite file of its own, and gives
 * every test class shared helpers for it. The constructor points the host's DataFile setting at a
 * fresh temporary path, makes the host start, then keeps the plug-in settings loaded afterwards as
 * the baseline. Run opens a new DI scope for each call, and the data and settings helpers all go
 * through it. UseSettingsAsync rebuilds the settings from that baseline each time, so a test
 * resets them by calling it with no change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using LinqToDB.Async;
using MelveVo.Plugin.Referral.ProductRewards;
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProductRewards.Tests;

/// <summary>
/// Every class marked with Collection("host") gets this same HostFixture instance; xUnit builds it
/// before the first of their tests and disposes it after the last.
/// </summary>
[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>
{
}

/// <summary>One example host on its own SQLite file, started once for all tests (EngineContext is static)</summary>
public sealed class HostFixture : IDisposable
{
    /// <summary>
    /// Customer ids the tests act as through Client; the tests rely on the host's data already
    /// holding these customers.
    /// </summary>
    public const int AdminId = 1;
    public const int CustomerId = 2;

    /// <summary>
    /// The N format gives 32 hex digits without dashes, so each fixture gets its own database file,
    /// which Dispose deletes.
    /// </summary>
    private readonly string _dataFile = Path.Combine(Path.GetTempPath(), $"productrewards-{Guid.NewGuid():N}.db");

    public HostFixture()
    {
        Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder.UseSetting("DataFile", _dataFile));
        // The test server is built on first use, so this throwaway client makes the host start
        // before its settings are read below.
        Factory.CreateClient().Dispose();
        // A constructor cannot await, hence the blocking Result; the loaded object becomes the
        // baseline that UseSettingsAsync copies.
        Installed = Run(sp => Task.FromResult(sp.GetRequiredService<ISettingService>().LoadSetting<ProductRewardsSettings>())).Result;
    }

    public WebApplicationFactory<Program> Factory { get; }

    /// <summary>The plug-in's settings as the installation saved them</summary>
    public ProductRewardsSettings Installed { get; }

    public static string NewEmail() => $"{Guid.NewGuid():N}@friend.test";

    public static FormUrlEncodedContent Form(params (string Key, object Value)[] fields) =>
        new(fields.Select(field => new KeyValuePair<string, string>(field.Key, field.Value?.ToString())));

    public static async Task<JsonElement> JsonAsync(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    /// <summary>A client whose requests come from that customer; without one, from a guest that keeps its cookies</summary>
    public HttpClient Client(int? customerId = null, string cookies = null)
    {
        // Redirects are not followed so tests can read Location headers. A customer client sends a
        // fixed Cookie header and stores no cookies; a guest client keeps the cookies it receives,
        // so its later requests stay the same guest.
        var client = Factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = customerId == null });
        if (customerId != null)
            client.DefaultRequestHeaders.Add("Cookie", $"Nop.Customer={customerId}" + (cookies == null ? "" : "; " + cookies));
        return client;
    }

    public async Task<T> Run<T>(Func<IServiceProvider, Task<T>> action)
    {
        // The await stays inside the using, so the scope and its services live until the action's
        // task has finished.
        using var scope = Factory.Services.CreateScope();
        return await action(scope.ServiceProvider);
    }

    public Task Run(Func<IServiceProvider, Task> action) => Run(async sp => { await action(sp); return 0; });

    public async Task<T> InsertAsync<T>(T entity) where T : BaseEntity
    {
        // Returns the same object, whose Id the repository insert has filled in; OrderAsync relies
        // on that at once.
        await Run(sp => sp.GetRequiredService<IRepository<T>>().InsertAsync(entity));
        return entity;
    }

    public Task<List<T>> WhereAsync<T>(Expression<Func<T, bool>> predicate) where T : BaseEntity =>
        Run(sp => sp.GetRequiredService<IRepository<T>>().Table.Where(predicate).OrderBy(entity => entity.Id).ToListAsync());

    /// <summary>The installed settings with the test's changes, saved for all stores; the caches are cleared</summary>
    public Task UseSettingsAsync(Action<ProductRewardsSettings> change = null) => Run(async sp =>
    {
        // The JSON round trip builds a separate copy, so the change never touches Installed and a
        // call without a change restores the installed values.
        var settings = JsonSerializer.Deserialize<ProductRewardsSettings>(JsonSerializer.Serialize(Installed));
        change?.Invoke(settings);
        await sp.GetRequiredService<ISettingService>().SaveSettingAsync(settings);
        // Clearing the cache makes the next request read the settings just saved.
        await sp.GetRequiredService<IStaticCacheManager>().ClearAsync();
    });

    public Task<ProductReward> RewardAsync(int customerId, int productId, string email, ProductRewardStatus status = ProductRewardStatus.Sent, int orderId = 0, DateTime? createdOnUtc = null) =>
        InsertAsync(new ProductReward
        {
            CustomerId = customerId, ProductId = productId, StoreId = 1, ReferralEmail = email, ProductRewardStatus = status,
            OrderId = orderId, CreatedOnUtc = createdOnUtc ?? DateTime.UtcNow
        });

    public async Task<Order> OrderAsync(int customerId, string billingEmail, OrderStatus status, params int[] productIds)
    {
        var address = await InsertAsync(new Address { Email = billingEmail });
        var order = await InsertAsync(new Order { CustomerId = customerId, StoreId = 1, BillingAddressId = address.Id, OrderStatus = status });
        foreach (var productId in productIds)
            await InsertAsync(new OrderItem { OrderId = order.Id, ProductId = productId, Quantity = 1 });
        return order;
    }

    public void Dispose()
    {
        Factory.Dispose();
        File.Delete(_dataFile);
    }
}
