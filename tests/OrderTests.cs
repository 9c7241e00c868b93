/*
 * Checks how referral rows change status when the host publishes order events or the plug-in's
 * schedule task runs. Each test sets the settings it needs, builds customers, orders and referral
 * rows straight through the repositories, publishes an event or runs the task in its own scope,
 * then reloads the rows and reads the points history and queued emails. The path traced is Sent to
 * Paid on a paid order, Paid to Calculated with points on a completed order, and Cancelled on
 * cancellation, where calculated points are taken back.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ProductRewards;
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Events;
using Xunit;
using static ProductRewards.Tests.HostFixture;

namespace ProductRewards.Tests;

/// <summary>The order events and the schedule task that move the referrals and their points</summary>
[Collection("host")]
public class OrderTests(HostFixture fixture)
{
    /// <summary>
    /// Publishing inside its own scope lets the consumers resolve scoped services as they would
    /// during a request.
    /// </summary>
    private Task PublishAsync<TEvent>(TEvent @event) => fixture.Run(sp => sp.GetRequiredService<IEventPublisher>().PublishAsync(@event));

    /// <summary>
    /// Reads the row again from the database; Assert.Single also fails when the row is gone.
    /// </summary>
    private async Task<ProductReward> ReloadAsync(ProductReward reward) => Assert.Single(await fixture.WhereAsync<ProductReward>(r => r.Id == reward.Id));

    /// <summary>
    /// A fresh registered referrer per test keeps the history and email queries below, which filter
    /// by its id and email, free of other tests' rows.
    /// </summary>
    private Task<Customer> ReferrerAsync() => fixture.InsertAsync(new Customer { Email = NewEmail(), IsRegistered = true });

    [Fact]
    public async Task Paid_order_marks_the_sent_referral_to_its_billing_email_paid()
    {
        await fixture.UseSettingsAsync(settings => settings.Points = 10);
        var friend = NewEmail();
        var reward = await fixture.RewardAsync(CustomerId, 1, friend);
        // The order holds product 2 while the referral is for product 1; the referral still
        // becomes Paid, so with the installed purchase rules the product does not have to match.
        var order = await fixture.OrderAsync(CustomerId, friend, OrderStatus.Processing, 2);

        await PublishAsync(new OrderPaidEvent(order));

        var rewardNow = await ReloadAsync(reward);

        Assert.Equal((ProductRewardStatus.Paid, order.Id), (rewardNow.ProductRewardStatus, rewardNow.OrderId));
        await fixture.UseSettingsAsync();
    }

    [Fact]
    public async Task Paid_order_follows_the_purchase_rules_and_does_nothing_when_off_or_without_points()
    {
        var friend = NewEmail();
        var referrer = await ReferrerAsync();
        var forKettle = await fixture.RewardAsync(referrer.Id, 2, friend);
        var forTeapot = await fixture.RewardAsync(referrer.Id, 3, friend);
        var order = await fixture.OrderAsync(CustomerId, friend, OrderStatus.Processing, 3);

        // Neither a disabled plug-in with points nor the installed settings change the referral;
        // the assertion after both publishes shows it is still Sent.
        await fixture.UseSettingsAsync(settings => { settings.Enabled = false; settings.Points = 10; });
        await PublishAsync(new OrderPaidEvent(order));
        await fixture.UseSettingsAsync();
        await PublishAsync(new OrderPaidEvent(order));
        Assert.Equal(ProductRewardStatus.Sent, (await ReloadAsync(forTeapot)).ProductRewardStatus);

        // With both purchase rules on, the teapot referral (product 3) is in the friend's order
        // but the referrer never bought it, so it is cancelled and tied to the order; the kettle
        // referral (product 2) is not in the order, so it stays Sent.
        await fixture.UseSettingsAsync(settings => { settings.Points = 10; settings.FriendsRequiredPurchase = true; settings.ReferringRequiredPurchase = true; });
        await PublishAsync(new OrderPaidEvent(order));
        var forTeapotNow = await ReloadAsync(forTeapot);
        Assert.Equal((ProductRewardStatus.Cancelled, order.Id), (forTeapotNow.ProductRewardStatus, forTeapotNow.OrderId));
        Assert.Equal(ProductRewardStatus.Sent, (await ReloadAsync(forKettle)).ProductRewardStatus);

        // Once the referrer has a complete order with product 2 and the friend pays for one, the
        // kettle referral passes both rules and becomes Paid.
        await fixture.OrderAsync(referrer.Id, referrer.Email, OrderStatus.Complete, 2);
        var kettleOrder = await fixture.OrderAsync(CustomerId, friend, OrderStatus.Processing, 2);
        await PublishAsync(new OrderPaidEvent(kettleOrder));
        var forKettleNow = await ReloadAsync(forKettle);
        Assert.Equal((ProductRewardStatus.Paid, kettleOrder.Id), (forKettleNow.ProductRewardStatus, forKettleNow.OrderId));
        await fixture.UseSettingsAsync();
    }

    [Fact]
    public async Task Cancelled_order_takes_the_points_back_only_from_calculated_referrals()
    {
        await fixture.UseSettingsAsync(settings => settings.Points = 10);
        var referrer = await ReferrerAsync();
        var friend = NewEmail();
        var order = await fixture.OrderAsync(CustomerId, friend, OrderStatus.Complete, 1);
        var calculated = await fixture.InsertAsync(new ProductReward { CustomerId = referrer.Id, ProductId = 1, StoreId = 1, ReferralEmail = friend, OrderId = order.Id, Points = 10, ProductRewardStatus = ProductRewardStatus.Calculated });
        var paid = await fixture.RewardAsync(referrer.Id, 2, friend, ProductRewardStatus.Paid, order.Id);

        // A status event whose order is still Complete leaves the calculated referral alone.
        await PublishAsync(new OrderStatusChangedEvent(order, OrderStatus.Processing));
        Assert.Equal(ProductRewardStatus.Calculated, (await ReloadAsync(calculated)).ProductRewardStatus);
        // Only the in-memory order is set to Cancelled while its row stays Complete, so the
        // outcome comes from the status the event carries.
        order.OrderStatus = OrderStatus.Cancelled;
        await PublishAsync(new OrderStatusChangedEvent(order, OrderStatus.Complete));

        var calculatedNow = await ReloadAsync(calculated);

        Assert.Equal((ProductRewardStatus.Cancelled, 0), (calculatedNow.ProductRewardStatus, calculatedNow.Points));
        Assert.Equal(ProductRewardStatus.Cancelled, (await ReloadAsync(paid)).ProductRewardStatus);
        // The new referrer starts with no points, so taking back 10 leaves a balance of -10; the
        // single history row shows the paid referral, which held no points, costs nothing.
        var history = Assert.Single(await fixture.WhereAsync<RewardPointsHistory>(h => h.CustomerId == referrer.Id));
        Assert.Equal((-10, -10, $"Points of referral {calculated.Id} taken back"), (history.Points, history.PointsBalance, history.Message));
        var email = Assert.Single(await fixture.WhereAsync<QueuedEmail>(e => e.To == referrer.Email));
        Assert.Contains("You have lost <strong>10</strong> Points", email.Body);
        await fixture.UseSettingsAsync();
    }

    [Fact]
    public async Task Schedule_task_gives_the_points_of_completed_orders_and_cancels_cancelled_ones()
    {
        await fixture.UseSettingsAsync(settings => settings.Points = 15);
        var referrer = await ReferrerAsync();
        var complete = await fixture.OrderAsync(CustomerId, NewEmail(), OrderStatus.Complete, 1);
        var cancelled = await fixture.OrderAsync(CustomerId, NewEmail(), OrderStatus.Cancelled, 1);
        var pending = await fixture.OrderAsync(CustomerId, NewEmail(), OrderStatus.Processing, 1);
        var earned = await fixture.RewardAsync(referrer.Id, 1, NewEmail(), ProductRewardStatus.Paid, complete.Id);
        var lost = await fixture.RewardAsync(referrer.Id, 1, NewEmail(), ProductRewardStatus.Paid, cancelled.Id);
        var waiting = await fixture.RewardAsync(referrer.Id, 1, NewEmail(), ProductRewardStatus.Paid, pending.Id);

        // ActivatorUtilities builds the task with its constructor arguments taken from the scope,
        // so the task needs no registration of its own.
        await fixture.Run(sp => ActivatorUtilities.CreateInstance<ProductRewardsEngineTask>(sp).ExecuteAsync());

        var earnedNow = await ReloadAsync(earned);

        // Only the referral on the complete order earns the 15 configured points; the one on the
        // cancelled order is cancelled, and the one on the processing order stays Paid.
        Assert.Equal((ProductRewardStatus.Calculated, 15), (earnedNow.ProductRewardStatus, earnedNow.Points));
        Assert.Equal(ProductRewardStatus.Cancelled, (await ReloadAsync(lost)).ProductRewardStatus);
        Assert.Equal(ProductRewardStatus.Paid, (await ReloadAsync(waiting)).ProductRewardStatus);
        var history = Assert.Single(await fixture.WhereAsync<RewardPointsHistory>(h => h.CustomerId == referrer.Id));
        Assert.Equal((15, 15, $"Points earned by referral {earned.Id}"), (history.Points, history.PointsBalance, history.Message));
        var email = Assert.Single(await fixture.WhereAsync<QueuedEmail>(e => e.To == referrer.Email));
        Assert.Contains("You have been awarded <strong>15</strong> Points", email.Body);
        await fixture.UseSettingsAsync();
    }
}
