using System.Threading.Tasks;
using Slots.Common;
using Slots.Common.Events;
using Slots.Common.Notifications.Remote;
using Slots.Common.Notifications.Remote.Appboy;

namespace ZALVETIA.Common.Notifications.Remote
{
    /// <summary>
    /// The marketing push service's common part: a platform sets up its SDK, and then the player's
    /// alias and data are sent; while the game is in front its pushes are not shown (the game's
    /// pause and resume are heard on the event aggregator).
    /// </summary>
    public abstract class AppBoyPushNotificationServiceBase : IAppboyPushNotificationService, IListener<GamePausedEvent>, IListener<GameResumedEvent>
    {
        protected readonly IPushNotificationSettings _settings;
        protected readonly PushUserInfo _pushUserInfo;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPushNotificationAnalytics _analytics;
        private string _deviceToken;

        protected AppBoyPushNotificationServiceBase(IPushNotificationSettings settings, IEventAggregator eventAggregator, PushUserInfo pushUserInfo,
            RootEventAggregator rootEventAggregator, IPushNotificationAnalytics analytics, IGameSession gameSession)
        {
            _settings = settings;
            _eventAggregator = eventAggregator;
            _pushUserInfo = pushUserInfo;
            _analytics = analytics;
            _eventAggregator.AddListener(this);
        }

        /// <summary>
        /// The device's push token as the service knows it; a new one is reported.
        /// </summary>
        protected string DeviceToken
        {
            get => _deviceToken;
            set
            {
                _deviceToken = value;
                _analytics?.PushTokenRegistered(value);
            }
        }

        /// <summary>
        /// Whether the device lets the app show notifications.
        /// </summary>
        protected virtual bool IsEnabledInOsSettings => true;

        public Task<bool> Initialize() => InitializePlatform();

        protected abstract Task<bool> InitializePlatform();

        protected abstract void SetupPlatformUserAlias();

        protected abstract void SendDataToService();

        /// <summary>
        /// The player's alias, then the data, go to the service.
        /// </summary>
        protected Task SendDataAsync()
        {
            SetupPlatformUserAlias();
            SendDataToService();
            return Task.CompletedTask;
        }

        protected virtual void Resumed()
        {
        }

        protected virtual void Paused()
        {
        }

        protected virtual void AppClosing()
        {
        }

        void IListener<GamePausedEvent>.Handle(GamePausedEvent message) => Paused();

        void IListener<GameResumedEvent>.Handle(GameResumedEvent message) => Resumed();

        public virtual void Dispose()
        {
            _eventAggregator.RemoveListener(this);
        }
    }
}
