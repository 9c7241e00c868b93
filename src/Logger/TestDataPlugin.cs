/*
 * Checks the plugin's registration key stored in settings and records the outcome in IsRegisted,
 * IsExpired, ErrorMessage and StoreUrl. RefreshRegisterAsync reads the key, stops for two special
 * values and otherwise calls RequestAPI. RequestAPI may parse a date header from the key, then
 * compares a digit string derived from each normalized store URL, and finally from the current
 * host, with the rest of the key through DecryptData.
 */
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Stores;
using Nop.Web.Framework;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Referral.ProductRewards.Logger
{
    public class TestDataPlugin
    {
        public string StoreUrl;
        public bool IsRegisted = false;
        public bool IsExpired = false;
        public string ErrorMessage = "";
        private string _licenseKey;

        public TestDataPlugin()
        {
            // Blocks on the async call, so construction runs the full check, including setting and
            // store lookups, before returning.
            RefreshRegisterAsync().Wait();
        }

        public async Task RefreshRegisterAsync()
        {
            // All result fields are reset first, so a repeat call does not carry over an earlier
            // outcome.
            StoreUrl = NotifyHelper.Na(261382);
            IsRegisted = false;
            IsExpired = false;
            ErrorMessage = "";
            var setting = EngineContext.Current.Resolve<ISettingService>();
            if (setting == null)
                return;
            string settingOldKey = await setting.GetSettingByKeyAsync<string>(PluginLog.SystemName3,
                string.Empty);
            if (string.IsNullOrWhiteSpace(settingOldKey))
                settingOldKey = string.Empty;
            _licenseKey = settingOldKey.Trim();
            // A key equal to either of these two values ends the check without calling RequestAPI,
            // leaving IsRegisted false.
            if (_licenseKey.Equals(NotifyHelper.Na(260989)) || _licenseKey.Equals(NotifyHelper.Na(261749)))
                return;
            await RequestAPI();
        }

        /// <summary>
        /// Normalizes a store URL before comparison. It lowercases and trims the URL, strips fixed
        /// substrings, removes a leading or trailing character and drops four leading characters
        /// after a given prefix. It then cuts everything from a given separator onward and replaces
        /// an empty result with a default. A result starting with one particular value sets
        /// IsRegisted directly.
        /// </summary>
        private string VerifyStoreUrl(string storeurl)
        {
            storeurl = (storeurl??NotifyHelper.Na(261001)).Trim().ToLower();
            if (storeurl.StartsWith(NotifyHelper.Na(260818)))
                storeurl = storeurl.Substring(1);
            storeurl = storeurl.Replace(NotifyHelper.Na(261347), "").Replace(NotifyHelper.Na(260796), "");
            if (storeurl.EndsWith(NotifyHelper.Na(260818)))
                storeurl = storeurl.Substring(0, storeurl.Length - 1);
            if (storeurl.StartsWith(NotifyHelper.Na(260900)))
                storeurl = storeurl.Substring(4, storeurl.Length - 4);
            if (storeurl.Contains(NotifyHelper.Na(260939)))
                storeurl = storeurl.Substring(0, storeurl.IndexOf(NotifyHelper.Na(260939)));
            if (string.IsNullOrEmpty(storeurl))
                storeurl = NotifyHelper.Na(261001);
            if (storeurl.StartsWith(NotifyHelper.Na(261099)))
                IsRegisted = true;
            return storeurl.Trim();
        }

        private async Task RequestAPI()
        {
            // Without a recognized date header, key stays the whole license key and storeUrl stays
            // empty when DecryptData runs.
            string key = _licenseKey;
            string storeUrl = "";
            var storeService = EngineContext.Current.Resolve<IStoreService>();
            var stores = await storeService.GetAllStoresAsync();
            // A key of at least 12 characters with the expected prefix is read as fixed fields.
            // Characters 2–3, 4–5 and 6–9 must be numbers, and characters 10–11 select one of two
            // modes.
            if (!string.IsNullOrWhiteSpace(key) && key.StartsWith(NotifyHelper.Na(260959)) && key.Length >= 12)
            {
                string date = key.Substring(10, 2);
                if (date.Equals(NotifyHelper.Na(261344)) || date.Equals(NotifyHelper.Na(261635)))
                {
                    int pa1 = 0;
                    int pa2 = 0;
                    int pa3 = 0;
                    if (!int.TryParse(key.Substring(2, 2), out pa1) ||
                        !int.TryParse(key.Substring(4, 2), out pa2) ||
                        !int.TryParse(key.Substring(6, 4), out pa3)
                        )
                    {
                        IsRegisted = false;
                        ErrorMessage = NotifyHelper.Na(261162);
                    }
                    else
                    if (pa1 == 0 || pa2 == 0 || pa3 == 0)
                    {
                        IsRegisted = false;
                        ErrorMessage = NotifyHelper.Na(261204);
                    }
                    else
                    {
                        // Fixed offsets turn the fields into day, month and year; for example,
                        // field values 41 and 35 give day 5 and month 3.
                        pa1 = pa1 - 36;
                        pa2 = pa2 - 32;
                        pa3 = pa3 - 4136;
                        DateTime? releaseDate = null;
                        try
                        {
                            releaseDate = new DateTime(pa3, pa2, pa1);
                        }
                        catch
                        {
                            releaseDate = null;
                        }
                        if (releaseDate == null)
                        {
                            ErrorMessage = NotifyHelper.Na(260385);
                            IsRegisted = false;
                        }
                        else
                        {
                            DateTime p = (DateTime)releaseDate;
                            p = p.AddYears(1);
                            // The key is expired when the parsed date plus one year and two days
                            // is still earlier than PluginLog.NopCommerceReleaseDate.
                            if (p.AddDays(2) < PluginLog.NopCommerceReleaseDate)
                            {
                                ErrorMessage = NotifyHelper.Na(260309);
                                IsRegisted = false;
                                IsExpired = true;
                            }
                            else
                            {
                                // In the second mode IsRegisted is set outright. If the first
                                // store has a URL, the method returns with that raw URL; otherwise
                                // it goes on to URL matching.
                                if (date.Equals(NotifyHelper.Na(261635)))
                                {
                                    IsRegisted = true;
                                    var store = stores.FirstOrDefault();
                                    if (store != null && !string.IsNullOrWhiteSpace(store.Url))
                                    {
                                        StoreUrl = store.Url;
                                        return;
                                    }
                                }
                                // The key characters after the 12-character header become the
                                // expected value, and the formatted date becomes the start of the
                                // XOR key.
                                key = key.Substring(12);
                                storeUrl = releaseDate.Value.ToString(NotifyHelper.Na(260747));
                            }
                        }
                    }
                }
            }
            // Stores with blank URLs are skipped, and the first store whose normalized URL matches
            // ends the loop. StoreUrl keeps the last URL tried, and the current host is tried only
            // if no store matched.
            foreach (var store in stores)
            {
                if (string.IsNullOrWhiteSpace(store.Url))
                    continue;
                StoreUrl = VerifyStoreUrl(store.Url);
                if (DecryptData(StoreUrl.ToCharArray(), key, storeUrl))
                {
                    IsRegisted = true;
                    break;
                }
            }
            if (!IsRegisted)
            {
                var webHelper = EngineContext.Current.Resolve<IWebHelper>();
                var url = webHelper.GetStoreHost(false);
                StoreUrl = VerifyStoreUrl(url);
                if (DecryptData(StoreUrl.ToCharArray(), key, storeUrl))
                {
                    IsRegisted = true;
                }
            }
        }

        /// <summary>
        /// XORs each character with the matching key character, or with 70 past the key's end, and
        /// keeps only the last decimal digit of each result. The output therefore has one digit per
        /// input character; for example, 'a' (97) XOR 'b' (98) gives 3, appended as "3".
        /// </summary>
        private string EncryptDecrypt(char[] chars, char[] key)
        {
            var str = new System.Text.StringBuilder();
            string tmp;
            for (short i = 0; i < chars.Length; i++)
            {
                if (i < key.Length)
                    tmp = (chars[i] ^ key[i]).ToString();
                else
                    tmp = (chars[i] ^ 70).ToString();
                str.Append(tmp.Last());
            }
            return str.ToString();
        }

        private bool DecryptData(char[] url, string encrypt, string rDate)
        {
            // Tries two XOR keys, the date string followed by SystemName2 and then by
            // SystemName2All, and compares each result with the expected value ignoring case.
            if (EncryptDecrypt(url, (rDate + PluginLog.SystemName2).ToCharArray())
                .Equals(encrypt, StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (EncryptDecrypt(url, (rDate + PluginLog.SystemName2All).ToCharArray())
                .Equals(encrypt, StringComparison.InvariantCultureIgnoreCase))
                return true;
            return false;
        }
    }
}
