/*
 * Carries one product reward row for the admin grid, pairing raw ids for product, customer, store
 * and order with display text for each, plus points, status text and creation time, while Id comes
 * from BaseNopEntityModel.
 */
using System;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Referral.ProductRewards.Models.Admin;

/// <summary>
/// Represents the ProductReward model
/// </summary>
public record ProductRewardModel : BaseNopEntityModel
{
    #region Properties
    /// <summary>
    /// ProductId and CustomerId hold keys only, and the readable ProductName and CustomerName are
    /// separate fields that have to be filled on their own.
    /// </summary>
    public int ProductId { get; set; }
    public int CustomerId { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Fields.ProductName")]
    public string ProductName { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Fields.Customer")]
    public string CustomerName { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Fields.ReferralEmail")]
    public string ReferralEmail { get; set; }
    /// <summary>
    /// StoreId has no display label, and StoreName is its shown counterpart.
    /// </summary>
    public int StoreId { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Fields.Store")]
    public string StoreName { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Fields.ProductRewardStatus")]
    public string ProductRewardStatus { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Fields.Points")]
    public int Points { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Fields.Order")]
    public int OrderId { get; set; }
    /// <summary>
    /// OrderHTML has no display label and keeps markup as a string alongside the numeric OrderId.
    /// </summary>
    public string OrderHTML { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ProductRewards.Fields.CreatedOn")]
    public DateTime CreatedOn { get; set; }
    #endregion
}
