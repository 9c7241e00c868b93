/*
 * Reacts to two order events from the nopCommerce event bus to settle product rewards matched by
 * the billing email. When an order is paid, it loads the store's rewards still in Sent status for
 * that email and, for each order item, marks one reward Paid, or Cancelled when the referring
 * customer lacks a completed purchase, storing the order id on it. When an order changes to
 * Cancelled, it loads the rewards tied to that order and email and passes each to
 * RemoveRewardPointsAsync. Both handlers stop early when the plugin is disabled or the billing
 * address has no email.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using MelveVo.Plugin.Referral.ProductRewards.Logger;
using MelveVo.Plugin.Referral.ProductRewards.Services;
using Nop.Core.Domain.Orders;
using Nop.Services.Common;
using Nop.Services.Events;
using Nop.Services.Orders;

namespace MelveVo.Plugin.Referral.ProductRewards
{
    public class OrderStatusEventConsumer : IConsumer<OrderPaidEvent>, IConsumer<OrderStatusChangedEvent>
    {
        private readonly IAddressService _addressService;
        private readonly IOrderService _orderService;
        private readonly IProductRewardsService _productRewardsService;
        private readonly ProductRewardsSettings _productRewardsSettings;
        private bool _showDebugInfo;
        private readonly ZENDATRALogger _logger;

        public OrderStatusEventConsumer(IAddressService addressService,
            IOrderService orderService,
            IProductRewardsService productRewardsService,
            ProductRewardsSettings productRewardsSettings)
        {
            _addressService = addressService;
            _orderService = orderService;
            _productRewardsService = productRewardsService;
            _productRewardsSettings = productRewardsSettings;
            // The flag is read once here, so changing the setting later does not affect an
            // existing instance or its logger.
            _showDebugInfo = productRewardsSettings.showDebugInfo;
            _logger = new ZENDATRALogger(_showDebugInfo);
        }

        private async Task DebugMessageToLogAsync(string message)
        {
            if (_showDebugInfo)
                await _logger.LogMessageAsync(message);
        }


        public async Task HandleEventAsync(OrderPaidEvent eventMessage)
        {

            var order = eventMessage.Order;
            if (order == null)
                return;

            //plugin disabled
            if (!_productRewardsSettings.Enabled)
                return;

            var billingAddress = await _addressService.GetAddressByIdAsync(order.BillingAddressId);
            if (billingAddress == null || string.IsNullOrWhiteSpace(billingAddress.Email))
                return;

            //no points to award
            if (_productRewardsSettings.Points <= 0)
                return;

            var email = billingAddress.Email?.Trim();

            // Only rewards in Sent status for this store and email are fetched, and the page size
            // lets them all arrive in one page.
            var productRewards =
                await _productRewardsService.GetAllProductRewardsAsync(
                storeId: order.StoreId,
                productRewardStatus: ProductRewardStatus.Sent,
                email: email,
                pageIndex: 0,
                pageSize: int.MaxValue - 1
                );

            await DebugMessageToLogAsync
                ($"1 OrderStatusEventConsumer - OrderPaidEvent- Order: {order.Id} Email: {email} total: {productRewards.Count}");

            if (!productRewards.Any()) //nothing to update
                return;

            var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
            foreach (var orderItem in orderItems)
            {
                // With FriendsRequiredPurchase on, an item only matches a reward for the same
                // product, and the oldest such reward wins; with it off, every item picks the
                // oldest Sent reward regardless of product.
                var originalProductReward = _productRewardsSettings.FriendsRequiredPurchase
                ? productRewards.Where(p => p.ProductId == orderItem.ProductId).OrderBy(o => o.CreatedOnUtc).FirstOrDefault()
                : productRewards.OrderBy(o => o.CreatedOnUtc).FirstOrDefault();

                // The list is not re-filtered after updates, so a reward already set to Paid or
                // Cancelled for an earlier item is found again and skipped. For example, two items
                // of the same product settle only one reward, even if a second Sent reward exists
                // for that product.
                if (originalProductReward != null && originalProductReward.ProductRewardStatus == ProductRewardStatus.Sent)
                {
                    if (_productRewardsSettings.ReferringRequiredPurchase)
                    {
                        // The referring customer must have a Complete order with the reward's
                        // product in the reward's store. Otherwise the reward is cancelled, linked
                        // to this order, and the Paid update below is skipped.
                        var completedOrders = await _orderService.SearchOrdersAsync(storeId: originalProductReward.StoreId,
                            customerId: originalProductReward.CustomerId, productId: originalProductReward.ProductId, orderStatusIds: new List<int> { (int)OrderStatus.Complete });
                        if (completedOrders == null || !completedOrders.Any())
                        {
                            originalProductReward.ProductRewardStatus = ProductRewardStatus.Cancelled;
                            originalProductReward.OrderId = order.Id;
                            await _productRewardsService.UpdateProductRewardAsync(originalProductReward);
                            continue;
                        }
                    }
                    //now update the product_reward
                    originalProductReward.ProductRewardStatus = ProductRewardStatus.Paid;
                    originalProductReward.OrderId = order.Id;
                    await _productRewardsService.UpdateProductRewardAsync(originalProductReward);
                }
            }
        }
        /// <summary>
        /// Only a change to Cancelled matters here; any other new status returns before any lookup.
        /// </summary>
        public async Task HandleEventAsync(OrderStatusChangedEvent eventMessage)
        {
            var order = eventMessage.Order;
            if (order == null)
                return;

            //if not 'Cancelled' no point in looking refund points
            if (order.OrderStatus != OrderStatus.Cancelled)
                return;

            //plugin disabled do nothing
            if (!_productRewardsSettings.Enabled)
                return;

            //billing info
            var billingAddress = await _addressService.GetAddressByIdAsync(order.BillingAddressId);
            if (billingAddress == null || string.IsNullOrWhiteSpace(billingAddress.Email))
                return;

            var email = billingAddress.Email.Trim();

            //find reward information
            var productRewards =
                await _productRewardsService.GetAllProductRewardsAsync(orderId: order.Id, storeId: order.StoreId, email: email, pageIndex: 0, pageSize: int.MaxValue - 1);

            await DebugMessageToLogAsync
                ($"2 OrderStatusEventConsumer - OrderStatusChangedEvent - Order: {order.Id} Email: {email} Canceled Order total: {productRewards.Count}");

            if (!productRewards.Any()) //nothing to update
                return;

            //found some
            foreach (var item in productRewards)
            {
                // Each reward is handled on its own and awaited in list order, so a failure stops
                // the rewards after it.
                await _productRewardsService.RemoveRewardPointsAsync(item);
            }

        }

    }
}
