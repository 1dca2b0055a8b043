/*
 * Receives AppsFlyer deep-link callbacks and passes their data on as an analytics event. When a
 * link is found, OnDeepLinking copies the non-empty link fields into the Data dictionary, logs
 * them, and writes one install-conversion event tagged "install_sync" with the stored AppsFlyer
 * ID. Any other status is sent as an error to the feature error stream. An exception thrown inside
 * the handler is caught and reported to that same stream, so it does not leave the SDK callback.
 */
using Android.Runtime;
using Com.Appsflyer.Deeplink;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Slots.Android.Common.AppsFlyer;

public class DeepLinkDetailsListener : Java.Lang.Object, IDeepLinkListener
{
    /// <summary>
    /// Dependencies are stored as given and used on every callback.
    /// </summary>
    public DeepLinkDetailsListener(IEventStream eventStream,
       string appsFlyerId, IFeaturesErrorsEventStream errorLogger)
    {
        _eventStream = eventStream;
        _appsFlyerId = appsFlyerId;
        _errorLogger = errorLogger;
    }

    public void OnDeepLinking(DeepLinkResult result)
    {
        try
        {
            Log.Info("DeepLink - OnDeepLinking start");
            // Every status other than Found goes to the else branch and is reported as an error.
            if (result.GetStatus() == DeepLinkResult.Status.Found)
            {
                var deepLinkData = result.DeepLink;
                // Fields of an earlier link are dropped, so the event carries this link's only.
                Data.Clear();

                // The array fixes each key name used in the event and the order in which the keys
                // are tried.
                foreach (var (key, value) in new (string, string?)[]{
                    ("deep_link_value", deepLinkData.DeepLinkValue),
                    ("Campaign ID", deepLinkData.CampaignId),
                    ("Campaign", deepLinkData.Campaign),
                    ("MatchType", deepLinkData.MatchType),
                    ("ClickHttpReferrer", deepLinkData.ClickHttpReferrer),
                    ("deep_link_sub1", deepLinkData.GetStringValue("deep_link_sub1")),
                    ("deep_link_sub2", deepLinkData.GetStringValue("deep_link_sub2")),
                    ("deep_link_sub3", deepLinkData.GetStringValue("deep_link_sub3")),
                    ("deep_link_sub4", deepLinkData.GetStringValue("deep_link_sub4")),
                    ("deep_link_sub5", deepLinkData.GetStringValue("deep_link_sub5")),
                    ("deep_link_sub6", deepLinkData.GetStringValue("deep_link_sub6")),
                    ("deep_link_sub7", deepLinkData.GetStringValue("deep_link_sub7")),
                    ("deep_link_sub8", deepLinkData.GetStringValue("deep_link_sub8")),
                    ("deep_link_sub9", deepLinkData.GetStringValue("deep_link_sub9")),
                    ("deep_link_sub10", deepLinkData.GetStringValue("deep_link_sub10")),
                })
                {
                    // Null and empty values are skipped, so a link with only deep_link_value and
                    // Campaign set gives just two entries.
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Add would throw on a duplicate key, but Data was just cleared and every
                        // key in the array is distinct.
                        Data.Add(key, value);
                    }
                }

                Log.Info($"DeepLink - Sync Call Returned Data: {string.Join('\n', Data.Select(x => $"{x.Key} {x.Value}"))}");

                // Joining the dictionary uses each KeyValuePair's ToString, so the payload is
                // lines such as "[Campaign, X]" separated by newlines.
                _eventStream.Write(EsEvents.AppsflyerInstallConvertionDataLoaded(_appsFlyerId,
                    string.Join(Environment.NewLine, Data), "install_sync"));
            }
            else
            {
                var errorString = result.GetError().ToString();
                Log.Error("DeepLinkListener: Deep linking error: " + errorString);
                _errorLogger.LogFeatureError(GameErrorsEventType.AppsflyerDeeplinkError, "Error on OnDeepLinking", errorString);
            }
            Log.Info("DeepLink - OnDeepLinking End");
        }
        catch (Exception e)
        {
            Log.Error("DeepLink - Error", e);
            _errorLogger.LogFeatureError(GameErrorsEventType.AppsflyerDeeplinkError, "Exception on OnDeepLinking", e);
        }
    }

    /// <summary>
    /// One static logger is shared by all listener instances.
    /// </summary>
    private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(nameof(DeepLinkDetailsListener));

    protected readonly IEventStream _eventStream;
    protected readonly string _appsFlyerId;
    private readonly IFeaturesErrorsEventStream _errorLogger;

    /// <summary>
    /// Instance field, cleared at each found link.
    /// </summary>
    private IDictionary<string, string> Data = new Dictionary<string, string>();
}
