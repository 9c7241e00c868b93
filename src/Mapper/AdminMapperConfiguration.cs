/*
 * An AutoMapper profile that defines mappings in both directions between the plugin's reward,
 * particular-product and settings entities and their admin models. Mappings toward a model ignore
 * the model members that have no entity counterpart. Mappings back to an entity copy matching
 * members by name.
 */
namespace MelveVo.Plugin.Referral.ProductRewards.Mapper
{
    using AutoMapper;
    using MelveVo.Plugin.Referral.ProductRewards.Domain;
    using MelveVo.Plugin.Referral.ProductRewards.Models.Admin;
    using Nop.Core.Infrastructure.Mapper;

    /// <summary>
    /// Represents AutoMapper configuration for product rewards
    /// </summary>
    public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
    {
        #region Ctor

        /// <summary>
        /// All maps are registered in the constructor, so they exist as soon as AutoMapper builds
        /// its configuration from this profile.
        /// </summary>
        public AdminMapperConfiguration()
        {
            // CustomProperties is ignored because the entity has no matching member, and an
            // unmapped destination member would otherwise fail AutoMapper's configuration
            // validation.
            CreateMap<ProductReward, ProductRewardModel>()
                .ForMember(dest => dest.CustomProperties, mo => mo.Ignore());

            // The reverse map needs no ignores, since validation checks only destination members
            // and the model's extra members are simply not read.
            CreateMap<ProductRewardModel, ProductReward>();


            CreateMap<ParticularProduct, ParticularProductModel>()
                .ForMember(dest => dest.CustomProperties, mo => mo.Ignore());

            CreateMap<ParticularProductModel, ParticularProduct>();


            // None of the ignored members comes from the settings object, so they keep their
            // default values after mapping. This includes the store URL, the message template ids,
            // every per-store override flag and the store scope, and the caller must fill them in
            // afterwards.
            CreateMap<ProductRewardsSettings, ProductRewardsSettingsModel>()
                .ForMember(dest => dest.StoreUrl, mo => mo.Ignore())
                .ForMember(dest => dest.IsRegisted, mo => mo.Ignore())
                .ForMember(dest => dest.ReferralMessageTemplateId, mo => mo.Ignore())
                .ForMember(dest => dest.AddPointsMessageTemplateId, mo => mo.Ignore())
                .ForMember(dest => dest.RemovePointsMessageTemplateId, mo => mo.Ignore())
                .ForMember(dest => dest.CheckedWidgetZones_OverrideForStore, mo => mo.Ignore())
                .ForMember(dest => dest.DiscountID_OverrideForStore, mo => mo.Ignore())
                .ForMember(dest => dest.Enabled_OverrideForStore, mo => mo.Ignore())
                .ForMember(dest => dest.EnableForParticularProducts_OverrideForStore, mo => mo.Ignore())
                .ForMember(dest => dest.EnablePopUpPageMessageOnlyOnMainPage_OverrideForStore, mo => mo.Ignore())
                .ForMember(dest => dest.EnablePopUpPageMessageReferral_OverrideForStore, mo => mo.Ignore())
                .ForMember(dest => dest.EnablePopUpPageMessage_OverrideForStore, mo => mo.Ignore())
                .ForMember(dest => dest.FriendsRequiredPurchase_OverrideForStore, mo => mo.Ignore())
                .ForMember(dest => dest.MessageForEmailAFriendPage_OverrideForStore, mo => mo.Ignore())
                .ForMember(dest => dest.MessageForPopUpPageForReferral_OverrideForStore, mo => mo.Ignore())
                .ForMember(dest => dest.ReferringRequiredPurchase_OverrideForStore, mo => mo.Ignore())
                .ForMember(dest => dest.SolicitationMessagePopUp_OverrideForStore, mo => mo.Ignore())
                .ForMember(dest => dest.SolicitationMessage_OverrideForStore, mo => mo.Ignore())
                .ForMember(dest => dest.TimeExpiredForCookiePopUpPage_OverrideForStore, mo => mo.Ignore())
                .ForMember(dest => dest.ActiveStoreScopeConfiguration, mo => mo.Ignore());


            // When mapping onto an existing settings instance, Version keeps its current value; on
            // a new instance it stays at its default.
            CreateMap<ProductRewardsSettingsModel, ProductRewardsSettings>()
                .ForMember(dest => dest.Version, mo => mo.Ignore());
        }

        #endregion

        #region Properties

        /// <summary>
        /// Order of this mapper implementation
        /// </summary>
        public int Order => 0;

        #endregion
    }
}
