using System;
using System.Collections.Generic;
using Nop.Web.Framework.Models;
using Nop.Web.Models.Customer;

namespace MelveVo.Plugin.Referral.ProductRewards.Models;

/// <summary>
/// Represents the customer referral model
/// </summary>
public partial record ProductReferralModel : BaseNopModel
{
    #region Ctor

    public ProductReferralModel()
    {
        ReferralDetails = new List<ReferralDetailsModel>();
    }

    #endregion

    #region Properties

    public IList<ReferralDetailsModel> ReferralDetails { get; set; }

    public CustomerNavigationModel NavigationModel { get; set; }

    #endregion

    #region Nested classes

    /// <summary>
    /// Represents the customer referral model
    /// </summary>
    public partial record ReferralDetailsModel : BaseNopEntityModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the product id
        /// </summary>
        public int ProductId { get; set; }
        
        /// <summary>
        /// Gets or sets the product name
        /// </summary>
        public string ProductName { get; set; }
        
        /// <summary>
        /// Gets or sets the product Se Name
        /// </summary>
        public string ProductSeName { get; set; }

        /// <summary>
        /// Gets or sets the Email of the person to whom the product link is send
        /// </summary>
        public string ReferralEmail { get; set; }

        /// <summary>
        /// Gets or sets Product Reward status
        /// </summary>
        public string ProductRewardStatus { get; set; }

        /// <summary>
        /// Gets or sets the earned Points
        /// </summary>
        public int Points { get; set; }

        /// <summary>
        /// Gets or sets the Date and Time of referral
        /// </summary>
        public DateTime CreatedOn { get; set; }

        #endregion
    }

    #endregion
}
