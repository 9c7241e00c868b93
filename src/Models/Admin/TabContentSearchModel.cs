/*
 * Search criteria record for an admin listing, adding an entity group, entity id and store-list
 * flag to the base search model's paging.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Referral.ProductRewards.Models.Admin
{
    public record TabContentSearchModel : BaseSearchModel
    {
        #region Properties

        public string EntityGroup { get; set; }

        public int EntityId { get; set; }

        public bool HideStoresList { get; set; }

        #endregion
    }
}
