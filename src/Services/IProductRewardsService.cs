/*
 * Declares the plug-in's data operations: filtered, paged queries plus get, insert, update and
 * delete for referrals (ProductReward) and for ParticularProduct rows, along with SyncAsync and
 * RemoveRewardPointsAsync.
 */
using System;
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using Nop.Core;

namespace MelveVo.Plugin.Referral.ProductRewards.Services
{
    public interface IProductRewardsService
    {
        /// <summary>
        /// By default the first page holds up to int.MaxValue - 1 rows, which in effect returns
        /// every match in one page.
        /// </summary>
        Task<IPagedList<ProductReward>> GetAllProductRewardsAsync(DateTime? createdFromUtc = null, DateTime? createdToUtc = null,
            int customerId = 0, string email = null, int productId = 0, int pageIndex = 0, int pageSize = int.MaxValue - 1,
            int storeId = 0, int orderId = 0, ProductRewardStatus? productRewardStatus = null);

        Task<ProductReward> GetProductRewardByIdAsync(int productRewardId);

        Task DeleteProductRewardAsync(ProductReward productReward);

        Task InsertProductRewardAsync(ProductReward productReward);

        Task UpdateProductRewardAsync(ProductReward productReward);

        /// <summary>
        /// Paging defaults match GetAllProductRewardsAsync: the first page, up to int.MaxValue - 1
        /// rows.
        /// </summary>
        Task<IPagedList<ParticularProduct>> GetAllParticularProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue - 1, int productId = 0, int storeId = 0);

        Task<ParticularProduct> GetParticularProductByIdAsync(int particularProductId);

        Task DeleteParticularProductAsync(ParticularProduct particularProduct);

        Task InsertParticularProductAsync(ParticularProduct particularProduct);

        Task SyncAsync();

        Task RemoveRewardPointsAsync(ProductReward productReward);
    }
}
