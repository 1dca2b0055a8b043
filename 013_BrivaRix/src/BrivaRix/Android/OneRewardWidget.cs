/*
 * Wraps the OneReward SDK behind IOneRewardWidget. InitializeAsync creates the SDK object once,
 * subscribes to its events and starts its init, returning a task that a "received" or "error"
 * event completes. SDK events arrive through AndroidOneRewardWidget.DispatchEvent into Pass, which
 * maps them to StatusChanged, DataUpdated and PopupClosed. Status is read from the SDK's response
 * data into a DralevoStatus. OpenPopup, the exchange-rate methods and RefreshData use the SDK
 * object that InitializeAsync creates, so it must run first.
 */
using System;
using Com.Galsazo.Events;
using ZALVETIA.Common.Managers.TotalRewardSocial;
using XLog;
using Event = Com.Galsazo.Events.Event;

namespace BrivaRix.Android
{
    public class OneRewardWidget : Java.Lang.Object, Com.Galsazo.Events.IEventCallback, IOneRewardWidget
    {
        private readonly string _telraniaRewardPlatformId;
        private static Logger Logger = LogManager.Default.GetLogger(typeof(OneRewardWidget).Name);
        private AndroidOneRewardWidget _oneReward;
        /// <summary>
        /// Replaced on every InitializeAsync call. A caller still awaiting an earlier, unfinished
        /// task keeps that task, and later events no longer complete it.
        /// </summary>
        private System.Threading.Tasks.TaskCompletionSource<DralevoStatus> _iniTaskCompletionSource = new System.Threading.Tasks.TaskCompletionSource<DralevoStatus>();

        /// <summary>
        /// Initialized with empty handlers so they can be invoked without null checks.
        /// </summary>
        public event Action StatusChanged = () => { };
        public event Action DataUpdated = () => { };

        public OneRewardWidget(string telraniaRewardPlatformId)
        {
            _telraniaRewardPlatformId = telraniaRewardPlatformId;
        }

        public void Pass(Event e)
        {
            Logger.Debug($"Pass event {e.Type}");
            switch (e.Type)
            {
                case "OneRewardEvent.received":
                {
                    var t = ToTotalRewardStatus();
                    // TrySetResult completes the task only once, so later data events only raise
                    // DataUpdated. The result is null when the response data or its status is
                    // missing.
                    _iniTaskCompletionSource.TrySetResult(t);
                    if (t != null)
                    {
                        DataUpdated();
                    }
                }
                    break;
                case "OneRewardEvent.statusChange":
                    StatusChanged();
                    break;
                case "OneRewardEvent.error":
                    // Completes initialization with null, so an error does not leave the caller
                    // waiting.
                    _iniTaskCompletionSource.TrySetResult(null);
                    break;
                case "OneRewardPopupEvent.dataReceived":
                    // The popup reports closing as a data payload; other payloads of this event
                    // are ignored.
                    if (e.Data.ToString() == "OneRewardPopupEvent.close")
                    {
                        PopupClosed?.Invoke();
                    }
                    break;
            }
        }

        private long TryGetLevelUpStatusPoints()
        {
            try
            {
                return _oneReward.OneRewardResponseData.AppRewards.LevelUpStatusPoints;
            }
            catch (Exception e)
            {
                Logger.Error("Error getting OneRewardResponseData.AppRewards.LevelUpStatusPoints", e);
                // Any failure reading the nested value gives 0 instead of failing the whole
                // status.
                return 0;
            }
        }

        public void OpenPopup(string deepLink = null)
        {
            Logger.Debug("OpenPopup");
            // Opens only when the application holds an activity reference, which MainActivity sets
            // on create and resume and clears on pause and destroy.
            if (global::Android.App.Application.Context is MainApplication application
                && application.MainActivity != null)
            {
                Logger.Debug("OpenPopup opening...");
                _oneReward.OpenPopup(application.MainActivity, deepLink);
            }
        }

        public event Action PopupClosed;

        public System.Threading.Tasks.Task<DralevoStatus> InitializeAsync(string trUrl, string appKey, string userId, string sessionId, string currency)
        {
            _iniTaskCompletionSource = new System.Threading.Tasks.TaskCompletionSource<DralevoStatus>();
            // Handlers are attached only when the SDK object is first created, so repeated calls
            // add no duplicate subscriptions.
            if (_oneReward == null)
            {
                _oneReward = new AndroidOneRewardWidget();
                _oneReward.OnEvent += Pass;
            }
            // The SDK gets fixed currency and language values, plus the platform id given to the
            // constructor.
            _oneReward.Init(trUrl, appKey, userId, sessionId, "USD", _telraniaRewardPlatformId, "en");
            Logger.Debug($"InitWithUrl {trUrl}, {appKey}, {userId}, {sessionId}");
            return _iniTaskCompletionSource.Task;
        }

        public DralevoStatus CurrentStatus
        {
            get
            {
                return ToTotalRewardStatus();
            }
        }

        private DralevoStatus ToTotalRewardStatus()
        {
            try
            {
                if (_oneReward == null || _oneReward.OneRewardResponseData == null || _oneReward.OneRewardResponseData.Status == null)
                {
                    return null;
                }

                // Enabled is always true once status data exists; StatusId is cast directly to the
                // status enum.
                return new DralevoStatus
                {
                    Enabled = true,
                    Status = (Slots.Common.Managers.TotalRewardSocial.DralevoStatusType)_oneReward.OneRewardResponseData.Status.StatusId,
                    StatusPoints = _oneReward.OneRewardResponseData.Status.StatusPoints,
                    TrAccountId = _oneReward.OneRewardResponseData.Status.TrAccountId,
                    TrEnabled = _oneReward.OneRewardResponseData.Status.TrEnabled,
                    LevelUpStatusPoints = TryGetLevelUpStatusPoints(),
                };
            }
            catch (Exception e)
            {
                Logger.Warn("ToTotalRewardStatus", e);
                return null;
            }
        }

        public int GetStatusPointsForAmount(double amount)
        {
            // The double amount is narrowed to float for the SDK.
            var points = _oneReward.ExchangeRate.GetStatusPointsForAmount((float)amount);
            Logger.Debug($"GetStatusPointsForAmount({amount})={points}");
            return points;
        }

        public int GetRewardCreditsForAmount(double amount)
        {
            var rc = _oneReward.ExchangeRate.GetRewardCreditsForAmount((float)amount);
            Logger.Debug($"GetRewardCreditsForAmount({amount})={rc}");
            return rc;
        }

        public void RefreshData()
        {
            Logger.Debug("RefreshData");
            _oneReward.RetrieveOneRewardData();
        }
    }

    public class AndroidOneRewardWidget: Com.Galsazo.One.Reward.OneReward
    {
        public override void DispatchEvent(Event p0)
        {
            // Forwards each SDK event to OnEvent before the base dispatch; OnEvent starts with an
            // empty handler, so invoking it needs no null check.
            OnEvent.Invoke(p0);
            base.DispatchEvent(p0);
        }
        public event Action<Event> OnEvent = (Event c) =>
        {
        };
    }
}
