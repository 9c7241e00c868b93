// Stand-ins for the hidden strings of the plug-in's code, global::b.a("…", n) and NotifyHelper.Na(n).
// They decode nothing: b.a hands its text back unchanged and NotifyHelper.Na gives "Na" + n, so what the
// hidden strings held (menu titles and URLs, default messages, task types, PluginLog names) stays unknown.
#pragma warning disable CS8981
internal static class b
{
    public static string a(string s, int n) => s;
}
#pragma warning restore CS8981

namespace MelveVo.Plugin.Referral.ProductRewards.Logger
{
    internal static class NotifyHelper
    {
        public static string Na(int n) => "Na" + n;
    }
}
