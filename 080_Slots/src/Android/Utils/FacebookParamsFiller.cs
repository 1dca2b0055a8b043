/*
 * Claims the app link data extra and copies the query parameters of its target URL into the
 * dictionary without overwriting existing keys. It returns true for that key even when the value
 * is not a bundle or has no target URL. The mapper therefore never stores the extra itself.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Core.Http;

namespace Slots.Android.Utils
{
    public class FacebookParamsFiller : IParamsFiller
    {
        private const string FacebookBundleKey = "al_applink_data";

        private const string FacebookTargetUrlKey = "target_url";

        public bool Fill(string key, object value, Dictionary<string, string> dict)
        {
            if (key != FacebookBundleKey)
            {
                return false;
            }

            if (value is Bundle bundle)
            {
                var targetUrl = bundle.GetString(FacebookTargetUrlKey);
                if (targetUrl != null)
                {
                    foreach (var param in UriUtil.ParseQueryString(targetUrl))
                    {
                        if (!dict.ContainsKey(param.Key))
                        {
                            dict.Add(param.Key, param.Value);
                        }
                    }
                }
            }

            return true;
        }
    }
}
