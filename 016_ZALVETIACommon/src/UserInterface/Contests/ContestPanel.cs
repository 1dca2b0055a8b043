/*
 * Hosts one contest view at a time inside a fixed container node and replaces it whenever the
 * State value changes. SwitchToState disposes the current ContestPanelState and builds the panel
 * for the new state. It passes that panel the stored settings, then blocks until the game thread
 * has placed the new node in the container. Update, Init, Close, back navigation and reward
 * display all go to whichever panel is current. The running panel's ThresholdPassed is raised
 * again as this class's own event.
 */
using ZALVETIA.Common.Model;
using ZALVETIA.Common.UserInterface.Contests.Data;
using ZALVETIA.Common.UserInterface.Contests.Panels;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using Evtero;
using Evtero.Content;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Collectibles.CardPackages;
using Slots.Common.API.Model.Contests;
using Slots.Common.DeviceInfo;
using Slots.Common.FeatureChecker;
using Slots.Common.Navigation;
using Slots.Common.Screen;
using System;
using System.Threading;
using System.Threading.Tasks;
using Core.Cache;
using Core.Http;

namespace ZALVETIA.Common.UserInterface.Contests
{
    public class ContestPanel : INavigationBackSupport, IDisposable
    {
        /// <summary>
        /// None has no panel. SwitchToState leaves _state null for it, and for any value without a
        /// case.
        /// </summary>
        public enum State
        {
            Coming,
            Running,
            Ended,
            Login,
            None,
            LevelLimitation,
            NoRunning
        }

        /// <summary>
        /// This is not readonly because Dispose clears it, and panels built after that receive
        /// null.
        /// </summary>
        private IContestPanelEventHandler _eventHandler;
        private readonly IFeaturesChecker _featuresChecker;
        private readonly IDeviceInfo _deviceInfo;
        private readonly SlotsGame _game;
        private readonly IDispatcher _dispatcher;
        private readonly IHierarchicContentManager _contentManager;
        private readonly ContainerNode _containerNode;
        /// <summary>
        /// The current panel. It is null only after a switch to a state that has no panel.
        /// </summary>
        private ContestPanelState _state;
        /// <summary>
        /// This starts as None so that the constructor's first switch is not skipped by the
        /// equality check.
        /// </summary>
        private State _currentState;
        /// <summary>
        /// Copied into each new panel at switch time only, so a later SetContestSettings does not
        /// reach the panel already shown.
        /// </summary>
        private ContestsSettingsResponse _contestsSettings;
        private readonly CacheManager _cacheManager;
        private readonly HttpClientFactory _httpClientFactory;
        private readonly IEventAggregator _eventAggregator;
        private readonly Func<IUserAvatarProvider> _userProfileAvatarProviderFunc;
        private readonly IContestsDataProvider _dataProvider;
        private readonly IUiControlFactory _controlFactory;
        private readonly IBenefitIconsUiControlFactory _benefitIconsUiControlFactory;
        private readonly SoundManager _soundManager;

        public event Action ThresholdPassed;

        public ContainerNode ContainerNode => _containerNode;
        public State CurrentState => _currentState;

        public ContestPanel(IHierarchicContentManager contentManager, IContestPanelEventHandler eventHandler,
            IFeaturesChecker featuresChecker, IDeviceInfo deviceInfo, SlotsGame game,
            IDispatcher dispatcher, CacheManager cacheManager, HttpClientFactory httpClientFactory, IEventAggregator eventAggregator,
            Func<IUserAvatarProvider> userProfileAvatarProviderFunc, IContestsDataProvider dataProvider,
            IUiControlFactory controlFactory, IBenefitIconsUiControlFactory benefitIconsUiControlFactory, SoundManager soundManager)
        {
            _eventHandler = eventHandler;
            _featuresChecker = featuresChecker;
            _deviceInfo = deviceInfo;
            _game = game;
            _dispatcher = dispatcher;
            _cacheManager = cacheManager;
            _httpClientFactory = httpClientFactory;
            _contentManager = contentManager;
            _eventAggregator = eventAggregator;
            _userProfileAvatarProviderFunc = userProfileAvatarProviderFunc;
            _dataProvider = dataProvider;
            _controlFactory = controlFactory;
            _benefitIconsUiControlFactory = benefitIconsUiControlFactory;
            _soundManager = soundManager;

            _containerNode = new ContainerNode(game, 0);

            _currentState = State.None;
            // The constructor therefore builds the Coming panel and waits for the game thread to
            // attach it before returning.
            SwitchToState(State.Coming);
        }

        public void SetContestSettings(ContestsSettingsResponse contestsSettings)
        {
            // Only stores the value. It takes effect at the next state switch that creates a
            // panel.
            _contestsSettings = contestsSettings;
        }

        public void Dispose()
        {
            // The handler is cleared first. The container is then detached and disposed, and after
            // it the current panel and the injected content manager, which this class disposes as
            // its own.
            _eventHandler = null;
            _containerNode.RemoveFromParentAndDispose();
            _state?.Dispose();
            _contentManager?.Dispose();
        }

        public void SwitchToState(State state)
        {
            // Switching to the current state is a no-op: the existing panel is kept and the
            // settings are not applied again.
            if (_currentState == state)
                return;

            // The old panel's node is removed from the container before the panel is disposed.
            if (_state?.ContainerNode != null)
                _containerNode.RemoveChild(_state.ContainerNode);
            _state?.Dispose();

            switch (state)
            {
                case State.Coming:
                    _state = new ContestComingPanel(_eventHandler, _controlFactory, _benefitIconsUiControlFactory, _soundManager);
                    break;
                case State.NoRunning:
                    _state = new NoRunningContestPanel(_eventHandler, _controlFactory, _benefitIconsUiControlFactory, _soundManager);
                    break;
                case State.LevelLimitation:
                    _state = new ContestLevelLimitationPanel(_eventHandler, _controlFactory, _benefitIconsUiControlFactory, _soundManager);
                    break;
                case State.Running:
                    // Only the running panel receives the game, content, cache, HTTP, event and
                    // avatar services.
                    var runningContestState = new ContestRunningPanel(
                        _game,
                        _contentManager,
                        _eventHandler,
                        _featuresChecker,
                        _deviceInfo,
                        _cacheManager,
                        _httpClientFactory,
                        _eventAggregator,
                        _userProfileAvatarProviderFunc,
                        _dataProvider,
                        _controlFactory,
                        _benefitIconsUiControlFactory,
                        _soundManager);
                    // Forwarding through a lambda lets subscribers of this class keep a single
                    // subscription while panels are replaced.
                    runningContestState.ThresholdPassed += () => ThresholdPassed?.Invoke();
                    _state = runningContestState;
                    break;
                case State.Ended:
                    _state = new ContestEndedPanel(_eventHandler, _controlFactory, _benefitIconsUiControlFactory, _soundManager);
                    break;
                case State.Login:
                    _state = new ContestLoginPanel(_eventHandler, _controlFactory, _benefitIconsUiControlFactory, _soundManager);
                    break;
                // With no panel, the container stays empty because the old node has already been
                // removed.
                default:
                    _state = null;
                    break;
            }

            // The state is recorded even when there is no panel, so a second switch to None
            // returns early.
            _currentState = state;

            if (_state == null)
                return;

            // Settings are applied before the node is shown.
            _state.SetSettings(_contestsSettings);

            // Wait blocks the caller until the scene change has run on the game thread. The
            // container is cleared, given the new panel's node, sized to the panel's scene-root
            // bounds, and updated once with zero elapsed time.
            _dispatcher.ToGameThreadAsync(() =>
            {
                _containerNode.RemoveAllChildren();
                _containerNode.AddChild(_state.ContainerNode);
                _containerNode.BoundingRect = _state.RootSceneObject.BoundingRect;
                _state.ContainerNode.Update(GameTime.Zero);
            }).Wait();
        }

        /// <summary>
        /// This and the following calls forward to the current panel without a null check. The base
        /// panel's versions do nothing, and its HandleBack returns false.
        /// </summary>
        public void Update(GameTime time)
        {
            _state.Update(time);
        }

        public void Init(ContestUserListResponse info)
        {
            _state.Init(info);
        }

        public void Update(ContestInfo info, CancellationToken token = default(CancellationToken))
        {
            _state.Update(info, token);
        }

        public void Close()
        {
            _state.Close();
        }

        public bool OnNavigateBack()
        {
            return _state.HandleBack();
        }

        public void SwitchToLoginState()
        {
            SwitchToState(State.Login);
        }

        /// <summary>
        /// This is null-checked, so when there is no panel the task completes without showing
        /// anything.
        /// </summary>
        public async Task ShowCollectiblesReward(CardPackageTypeInfo packageInfo, int placesTo, bool isSpecificChest)
        {
            if (_state != null)
                await _state.ShowCollectiblesReward(packageInfo, placesTo, isSpecificChest);
        }

        /// <summary>
        /// This is null-checked like ShowCollectiblesReward.
        /// </summary>
        public async Task ShowExtraPickReward(int placesTo)
        {
            if (_state != null)
            {
                await _state.ShowExtraPickReward(placesTo);
            }
        }
    }
}
