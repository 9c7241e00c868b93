/*
 * Stores and queries referral product rewards and the particular products linked to them, and
 * turns paid rewards into customer reward points once their orders settle. The two repositories
 * support filtered, paged, newest-first listing plus basic insert, update and delete. SyncAsync
 * loads every reward in the Paid status, looks up its order, and sends completed orders to
 * AddRewardPointsAsync and cancelled ones to RemoveRewardPointsAsync. These two methods move a
 * reward's status along, record the points on the reward, write reward point history entries and
 * send notification emails. Debug messages are written only when the settings enable them.
 */
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using MelveVo.Plugin.Referral.ProductRewards.Logger;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Messages;
using Nop.Services.Orders;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Referral.ProductRewards.Services
{
    /// <summary>
    /// Reward status acts as a state machine here: Paid or Sent rewards can be credited and become
    /// Calculated, and Calculated rewards can be reversed and become Cancelled.
    /// </summary>
    public class ProductRewardsService : IProductRewardsService
    {
        private readonly IRepository<ProductReward> _productRewardsRepository;
        private readonly IRepository<ParticularProduct> _particularProductsRepository;
        private readonly IOrderService _orderService;
        private readonly ICustomerService _customerService;
        private readonly IRewardPointService _rewardPointService;
        private readonly Nop.Services.Localization.ILocalizationService _localizationService;
        private readonly IWorkflowMessageService _workflowMessageService;
        /// <summary>
        /// Kept so AddRewardPointsAsync reads the current Points value on each call, unlike the
        /// debug flag, which is copied once.
        /// </summary>
        private readonly ProductRewardsSettings _settings;
        /// <summary>
        /// Copied from the settings in the constructor, so changing the setting later does not
        /// affect an existing instance.
        /// </summary>
        private bool _showDebugInfo;
        private readonly ZENDATRALogger _zendatraLogger;

        public ProductRewardsService(IRepository<ProductReward> productRewardRepository,
            IRepository<ParticularProduct> particularProductRepository,
            IOrderService orderService,
            ICustomerService customerService,
            IRewardPointService rewardPointService,
            Nop.Services.Localization.ILocalizationService localizationService,
            IWorkflowMessageService workflowMessageService,
            ProductRewardsSettings productRewardsSettings)
        {
            _productRewardsRepository = productRewardRepository;
            _particularProductsRepository = particularProductRepository;
            _orderService = orderService;
            _customerService = customerService;
            _rewardPointService = rewardPointService;
            _localizationService = localizationService;
            _workflowMessageService = workflowMessageService;
            _settings = productRewardsSettings;
            _showDebugInfo = productRewardsSettings.showDebugInfo;
            // The logger receives the same flag, and Log also checks it before each call.
            _zendatraLogger = new ZENDATRALogger(_showDebugInfo);
        }

        #region ProductRewardOperations

        /// <summary>
        /// Gets all product rewards
        /// </summary>
        /// <param name="createdFromUtc">Log item creation from; null to load all records</param>
        /// <param name="createdToUtc">Log item creation to; null to load all records</param>
        /// <param name="customerId">Customer identifier; pass 0 to load all records</param>
        /// <param name="referralEmail">Email; pass null to load all records</param>
        /// <param name="productId">Product identifier; pass 0 to load all records</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="storeId">Store identifier; pass 0 to load all records</param>
        /// <param name="orderId">Order identifier; pass 0 to load all records</param>
        /// <param name="productRewardStatus">Product reward status; pass null to load all records</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the PagedList product rewards
        /// </returns>
        public virtual async Task<IPagedList<ProductReward>> GetAllProductRewardsAsync(DateTime? createdFromUtc = null,
            DateTime? createdToUtc = null, int customerId = 0, string referralEmail = null, int productId = 0, int pageIndex = 0,
            int pageSize = int.MaxValue - 1, int storeId = 0, int orderId = 0, ProductRewardStatus? productRewardStatus = null)
        {
            // Only an explicit int.MaxValue is lowered, so a caller passing it gets the same size
            // as the default. For example, 2147483647 becomes 2147483646.
            if (pageSize == int.MaxValue)
                pageSize = int.MaxValue - 1;

            // Each filter below adds to the query without running it. The query runs only in
            // ToPagedListAsync, so every filter applies in the database.
            var productRewards = _productRewardsRepository.Table;

            // Both date bounds are inclusive, so a reward created exactly at createdFromUtc or
            // createdToUtc is returned.
            if (createdFromUtc.HasValue)
                productRewards = productRewards.Where(productReward => createdFromUtc.Value <= productReward.CreatedOnUtc);
            if (createdToUtc.HasValue)
                productRewards = productRewards.Where(productReward => createdToUtc.Value >= productReward.CreatedOnUtc);
            if (customerId > 0)
                productRewards = productRewards.Where(productReward => productReward.CustomerId == customerId);
            if (productRewardStatus.HasValue)
            {
                // The enum is cast to int before the lambda, so the expression compares the stored
                // status id column with a constant.
                var productRewardStatusId = (int)productRewardStatus.Value;
                productRewards = productRewards.Where(productReward => productReward.ProductRewardStatusId == productRewardStatusId);
            }
            if (!string.IsNullOrEmpty(referralEmail))
            {
                referralEmail = referralEmail.Trim().ToLower();
                productRewards = productRewards.Where(productReward => !string.IsNullOrEmpty(productReward.ReferralEmail)
                    && productReward.ReferralEmail.Contains(referralEmail));
            }
            if (productId > 0)
                productRewards = productRewards.Where(productReward => productReward.ProductId == productId);
            if (storeId > 0)
                productRewards = productRewards.Where(productReward => productReward.StoreId == storeId);
            if (orderId > 0)
                productRewards = productRewards.Where(productReward => productReward.OrderId == orderId);

            // Descending Id order lists the newest rewards first and gives a fixed order, so pages
            // do not overlap.
            productRewards = productRewards.OrderByDescending(productReward => productReward.Id);

            return await productRewards.ToPagedListAsync(pageIndex, pageSize);
        }

        /// <summary>
        /// Gets a product reward
        /// </summary>
        /// <param name="productRewardId">Product reward identifier</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the product reward
        /// </returns>
        public virtual async Task<ProductReward> GetProductRewardByIdAsync(int productRewardId)
        {
            // An id of 0 returns null without querying the repository.
            if (productRewardId == 0)
                return null;

            return await _productRewardsRepository.GetByIdAsync(productRewardId);
        }

        /// <summary>
        /// Deletes a product reward
        /// </summary>
        /// <param name="productReward">ProductReward</param>
        public virtual async Task DeleteProductRewardAsync(ProductReward productReward)
        {
            if (productReward == null)
                throw new ArgumentNullException(nameof(productReward));

            await _productRewardsRepository.DeleteAsync(productReward);
        }

        /// <summary>
        /// Insert new product reward
        /// </summary>
        /// <param name="productReward">ProductReward</param>
        public virtual async Task InsertProductRewardAsync(ProductReward productReward)
        {
            if (productReward == null)
                throw new ArgumentNullException(nameof(productReward));

            // Null, empty and whitespace-only emails are all rejected, so every reward inserted
            // here has a usable email.
            if (string.IsNullOrWhiteSpace(productReward.ReferralEmail))
                throw new ArgumentNullException(nameof(productReward.ReferralEmail));

            productReward.ReferralEmail = productReward.ReferralEmail.Trim().ToLower();

            await _productRewardsRepository.InsertAsync(productReward);
        }

        /// <summary>
        /// Updates the product reward
        /// </summary>
        /// <param name="productReward">ProductReward</param>
        public virtual async Task UpdateProductRewardAsync(ProductReward productReward)
        {
            if (productReward == null)
                throw new ArgumentNullException(nameof(productReward));

            await _productRewardsRepository.UpdateAsync(productReward);
        }

        #endregion

        #region ParticularProducts

        /// <summary>
        /// Gets all particular products
        /// </summary>
        /// <param name="productId">Product identifier; pass 0 to load all records</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="storeId">Store identifier; pass 0 to load all records</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the PagedList particular products
        /// </returns>
        public virtual async Task<IPagedList<ParticularProduct>> GetAllParticularProductsAsync(
            int pageIndex = 0, int pageSize = int.MaxValue - 1, int productId = 0, int storeId = 0)
        {
            // The same page-size adjustment as in GetAllProductRewardsAsync, so int.MaxValue
            // becomes int.MaxValue - 1.
            if (pageSize == int.MaxValue)
                pageSize = int.MaxValue - 1;

            var particularProducts = _particularProductsRepository.Table;

            // A productId or storeId of 0 or less skips that filter. Results are then ordered
            // newest first by Id.
            if (productId > 0)
                particularProducts = particularProducts.Where(particularProduct => particularProduct.ProductId == productId);
            if (storeId > 0)
                particularProducts = particularProducts.Where(particularProduct => particularProduct.StoreId == storeId);

            particularProducts = particularProducts.OrderByDescending(particularProduct => particularProduct.Id);

            return await particularProducts.ToPagedListAsync(pageIndex, pageSize);
        }

        /// <summary>
        /// Gets a particular product
        /// </summary>
        /// <param name="particularProductId">Particular product identifier</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the particular product
        /// </returns>
        public virtual async Task<ParticularProduct> GetParticularProductByIdAsync(int particularProductId)
        {
            // An id of 0 returns null without a repository call.
            if (particularProductId == 0)
                return null;

            return await _particularProductsRepository.GetByIdAsync(particularProductId);
        }

        /// <summary>
        /// Deletes a particular product
        /// </summary>
        /// <param name="particularProduct">ParticularProduct</param>
        public virtual async Task DeleteParticularProductAsync(ParticularProduct particularProduct)
        {
            if (particularProduct == null)
                throw new ArgumentNullException(nameof(particularProduct));

            await _particularProductsRepository.DeleteAsync(particularProduct);
        }

        /// <summary>
        /// Insert new particular product
        /// </summary>
        /// <param name="particularProduct">ParticularProduct</param>
        public virtual async Task InsertParticularProductAsync(ParticularProduct particularProduct)
        {
            if (particularProduct == null)
                throw new ArgumentNullException(nameof(particularProduct));

            await _particularProductsRepository.InsertAsync(particularProduct);
        }

        /// <summary>
        /// Updates the particular product
        /// </summary>
        /// <param name="particularProduct">ParticularProduct</param>
        public virtual async Task UpdateParticularProductAsync(ParticularProduct particularProduct)
        {
            if (particularProduct == null)
                throw new ArgumentNullException(nameof(particularProduct));

            await _particularProductsRepository.UpdateAsync(particularProduct);
        }

        #endregion

        /// <summary>
        /// Writes nothing unless debug info was enabled when the service was built.
        /// </summary>
        private async Task Log(string message)
        {
            if (_showDebugInfo)
                await _zendatraLogger.LogMessageAsync(message);
        }

        #region Sync

        /// <summary>
        /// Synchronization
        /// </summary>
        public virtual async Task SyncAsync()
        {
            // With the default page size, one page holds all Paid rewards. Rewards in other
            // statuses, including Sent, are not loaded here.
            var productRewards = await GetAllProductRewardsAsync(productRewardStatus: ProductRewardStatus.Paid);

            await Log($"Paid rewards: {productRewards.Count}");

            foreach (var productReward in productRewards)
            {
                // A missing order, or an order that is neither Complete nor Cancelled, leaves the
                // reward Paid, so the next sync checks it again.
                var order = await _orderService.GetOrderByIdAsync(productReward.OrderId);
                if (order != null)
                {
                    if (order.OrderStatus == OrderStatus.Complete)
                    {
                        await Log($"Order {order.Id} is completed");

                        // After a successful credit the reward becomes Calculated, so later syncs
                        // no longer load it. If its order is later cancelled, this loop does not
                        // reach it.
                        await AddRewardPointsAsync(productReward);
                    }
                    if (order.OrderStatus == OrderStatus.Cancelled)
                    {
                        await Log($"Order {order.Id} is cancelled");

                        // A reward reaching this point is still Paid, not Calculated, so
                        // RemoveRewardPointsAsync removes no points here. It only zeroes the
                        // reward and marks it Cancelled.
                        await RemoveRewardPointsAsync(productReward);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Add reward points
        /// </summary>
        /// <param name="productReward">Product reward</param>
        public virtual async Task AddRewardPointsAsync(ProductReward productReward)
        {
            if (productReward == null)
                throw new ArgumentNullException(nameof(productReward));

            // Rewards in any other status, such as Calculated or Cancelled, are left untouched, so
            // calling this twice does not credit twice.
            if (productReward.ProductRewardStatus == ProductRewardStatus.Paid
                || productReward.ProductRewardStatus == ProductRewardStatus.Sent)
            {
                var customer = await _customerService.GetCustomerByIdAsync(productReward.CustomerId);
                // A missing customer, or a configured Points value of 0 or less, leaves the reward
                // unchanged in its current status. Under SyncAsync it is then retried on the next
                // run.
                if (customer != null)
                {
                    var points = _settings.Points;
                    if (points > 0)
                    {
                        // The history message is the localized resource with the reward Id
                        // substituted for the {0} placeholder. The entry is written before the
                        // reward is updated, so if this call throws, the reward stays in its
                        // earlier status.
                        await _rewardPointService.AddRewardPointsHistoryEntryAsync(
                            customer,
                            points,
                            productReward.StoreId,
                            string.Format(await _localizationService.GetResourceAsync("Plugin.MelveVo.Referral.ProductRewards.Order.RewardPoints.Message"), productReward.Id));

                        // The credited amount is saved on the reward, so RemoveRewardPointsAsync
                        // can reverse exactly this amount even if the Points setting changes
                        // later.
                        productReward.Points = points;
                        productReward.ProductRewardStatus = ProductRewardStatus.Calculated;
                        await UpdateProductRewardAsync(productReward);

                        //send email
                        await _workflowMessageService.SendProductRewardNotificationsAsync(productReward, MessageTemplateAddPoints.SystemName);
                    }
                }
            }
        }

        /// <summary>
        /// Remove reward points
        /// </summary>
        /// <param name="productReward">Product reward</param>
        public virtual async Task RemoveRewardPointsAsync(ProductReward productReward)
        {
            if (productReward == null)
                throw new ArgumentNullException(nameof(productReward));

            // Only a Calculated reward has points to take back. Any other status skips straight to
            // cancellation below.
            if (productReward.ProductRewardStatus == ProductRewardStatus.Calculated)
            {
                var customer = await _customerService.GetCustomerByIdAsync(productReward.CustomerId);
                if (customer != null)
                {
                    // The stored amount is negated for a debit. For example, Points 50 gives a -50
                    // history entry, while Points 0 gives 0 and no entry or email is written.
                    var points = - productReward.Points;
                    if (points < 0)
                    {
                        await _rewardPointService.AddRewardPointsHistoryEntryAsync(
                            customer,
                            points,
                            productReward.StoreId,
                            string.Format(await _localizationService.GetResourceAsync("Plugin.MelveVo.Referral.ProductRewards.Order.CancelledRewardPoints.Message"), productReward.Id));

                        //send email
                        await _workflowMessageService.SendProductRewardNotificationsAsync(productReward, MessageTemplateRemovePoints.SystemName);
                    }
                }
            }

            // These steps run for every status and even when the customer is missing, so every
            // reward passed in ends Cancelled with zero points.
            productReward.Points = 0;
            productReward.ProductRewardStatus = ProductRewardStatus.Cancelled;
            await UpdateProductRewardAsync(productReward);
        }
    }
}
