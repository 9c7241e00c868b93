/*
 * Static constants and values read by the registration check and by the view path lookup.
 */
using System;
using Nop.Web.Framework;

namespace MelveVo.Plugin.Referral.ProductRewards.Logger
{
    public static class PluginLog
    {
        public const int ReleaseVersion = 200;
        public static string SystemName => NotifyHelper.Na(261004);
        public static string SystemName2 => NotifyHelper.Na(260908);
        public static string SystemName2All => NotifyHelper.Na(261186);
        public static string SystemName3 => NotifyHelper.Na(260930);
        public static string Folder => NotifyHelper.Na(261196);
        /// <summary>
        /// Fixed reference date that TestDataPlugin compares against when deciding expiry.
        /// </summary>
        public static DateTime NopCommerceReleaseDate => new DateTime(2022, 12, 20);
    }
}
