// Stand-in for the One Reward loyalty SDK, a rewards service that is not rebuilt: the widget
// dispatches its events to the app; no rewards server is reachable from this host, so each request
// for the player's data ends in the SDK's error event and no data or popup is shown.
using Android.App;
using Android.Runtime;
using Com.Galsazo.One.Reward.Models;

namespace Com.Galsazo.Events
{
    [Register("com/galsazo/events/Event", DoNotGenerateAcw = true)]
    public class Event : Java.Lang.Object
    {
        public Event(string type, Java.Lang.Object data = null)
        {
            Type = type;
            Data = data;
        }

        public string Type { get; }

        public Java.Lang.Object Data { get; }
    }

    [Register("com/galsazo/events/IEventCallback", DoNotGenerateAcw = true)]
    public interface IEventCallback : IJavaObject
    {
        void Pass(Event e);
    }
}

namespace Com.Galsazo.One.Reward
{
    [Register("com/galsazo/one/reward/OneReward", DoNotGenerateAcw = true)]
    public class OneReward : Java.Lang.Object
    {
        public const string ErrorEvent = "OneRewardEvent.error";

        /// <summary>The player's data of the last answer; none without a rewards server.</summary>
        public IOneRewardResponseModel OneRewardResponseData { get; private set; }

        public IExchangeRateModel ExchangeRate => OneRewardResponseData?.ExchangeRate;

        public string UserId { get; private set; }

        public void Init(string url, string appKey, string userId, string sessionId, string currency, string platformId, string language)
        {
            UserId = userId;
            RetrieveOneRewardData();
        }

        public void RetrieveOneRewardData() => DispatchEvent(new Events.Event(ErrorEvent, "no rewards server"));

        /// <summary>The popup shows the player's data; without it nothing is shown.</summary>
        public void OpenPopup(Activity activity, string deepLink)
        {
        }

        public virtual void DispatchEvent(Events.Event e)
        {
        }
    }
}
