/*
 * Lets the SDK open a checkout URL and receive return deep links, along with their scheme and
 * address.
 */
using System;

namespace Telrania.Purchases.AppleDtc
{
    public interface IAppleDtcBrowser
    {
        void OpenUrl(string url);
    }

    public interface IAppleDtcDeepLinkService
    {
        event Action<string> DeepLinkActivated;
        string DeepLinkUrlScheme { get; }
        string DeepLinkAddress { get; }
    }
}
