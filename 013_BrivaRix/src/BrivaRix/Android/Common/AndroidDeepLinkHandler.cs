/*
 * Routes deep-link intents to the base handler, but waits until the game has initialized. An early
 * intent is only recorded as LastLink with an unknown source and kept, then OnGameInitialized
 * replays it. After initialization, each intent is checked both as an Appboy link and as a
 * Facebook link.
 */
using Android.Content;
using Slots.Common.DeepLinks;
using Slots.Common.DeviceInfo;
using ZALVETIA.Common.DeepLinks;

namespace BrivaRix.Android.Common
{
    public class AndroidDeepLinkHandler : DeepLinkHandler
    {
        private const string FbPackageName = "com.facebook.application";

        private bool _gameInitialized;
        private Intent _intent;

        public AndroidDeepLinkHandler(IKeyValueStorage userSettings) : base(userSettings)
        {
        }

        public void OnGameInitialized()
        {
            // The flag is set before the replay so that HandleIntent takes the dispatch branch
            // instead of storing the intent again.
            _gameInitialized = true;
            if (_intent != null)
            {
                HandleIntent(_intent);
                _intent = null;
            }
        }

        public void HandleIntent(Intent intent)
        {
            if (intent == null)
            {
                return;
            }

            if (!_gameInitialized)
            {
                LastLink = new DeepLinkData(intent.DataString, DeepLinkSources.Unknown, GetLinkType());
                // Only the latest early intent is kept; a second one arriving before
                // initialization replaces the first.
                _intent = intent;
            }
            else
            {
                // Both checks run, so an intent that matches both reaches HandleLink twice, once
                // per source. An example is an app-scheme link opened with ACTION_VIEW and the
                // browsable category.
                HandleAppboy(intent);
                HandleFacebook(intent);
            }
        }

        private void HandleFacebook(Intent intent)
        {
            if (!string.IsNullOrEmpty(intent.DataString) && intent.Action != null)
            {
                LinkType linkType = GetLinkType();
                // && binds tighter than ||, so this accepts an action prefixed by FbPackageName,
                // or a VIEW action that also has the browsable category.
                if (intent.Action.StartsWith(FbPackageName) || intent.Action == Intent.ActionView && intent.HasCategory(Intent.CategoryBrowsable))
                {
                    HandleLink(new DeepLinkData(intent.DataString, DeepLinkSources.Facebook, linkType));
                }
            }
        }

        private void HandleAppboy(Intent intent)
        {
            string link = string.Empty;
            LinkType linkType = GetLinkType();
            // A data string with the app scheme wins over a "uri" extra; with neither, link stays
            // empty and nothing is handled.
            if (!string.IsNullOrEmpty(intent.DataString) && intent.DataString.Contains("brivarix://"))
            {
                link = intent.DataString;
            }
            else if (intent.Extras != null && intent.Extras.ContainsKey("uri"))
            {
                link = intent.Extras.GetString("uri");
            }

            if (!string.IsNullOrEmpty(link))
            {
                HandleLink(new DeepLinkData(link, DeepLinkSources.AppBoy, linkType));
            }
        }
    }
}
