/*
 * Builds the plug-in's admin models. The Prepare…SearchModelAsync methods fill a search model for
 * a page or tab, and the list methods turn a search model into one page of rows. The two
 * ProductRewardListModel overloads differ only in the search model they take.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ProductRewards.Models.Admin;

namespace MelveVo.Plugin.Referral.ProductRewards.Factories.Admin;

public interface IProductRewardsModelFactory
{
    Task<ProductRewardSearchModel> PrepareProductRewardSearchModelAsync(ProductRewardSearchModel searchModel);

    Task<ProductRewardListModel> PrepareProductRewardListModelAsync(ProductRewardSearchModel searchModel);

    Task<ParticularProductSearchModel> PrepareParticularProductSearchModelAsync(ParticularProductSearchModel searchModel);

    Task<ParticularProductListModel> PrepareParticularProductListModelAsync(ParticularProductSearchModel searchModel);

    Task<TabContentSearchModel> PrepareTabContentSearchModelAsync(TabContentSearchModel searchModel);

    Task<ProductRewardListModel> PrepareProductRewardListModelAsync(TabContentSearchModel searchModel);
}
