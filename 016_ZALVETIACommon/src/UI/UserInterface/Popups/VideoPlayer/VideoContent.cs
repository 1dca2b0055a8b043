/*
 * Wraps a platform video view inside a popup scene: it asks the injected factory for a view, sizes
 * it to the short placeholder node and wires the sound, play/pause, replay and timer controls to
 * it. Callers set the mode with SetMode, then call LoadVideoUrlAsync, then LoadAsync to size the
 * frame and start playback. The mode is read while loading, so it has to be set first. Player
 * events come back into OnVideoEnded, OnVideoFailed, OnVideoCorrupted and OnTimerUpdated, which
 * switch the scene state machines with the event names in States or raise OnClose.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Ext;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Slots.Common.API.Model.LobbyService.InApp;
using Slots.Common.DeviceInfo;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UI.UserInterface.Popups.VideoPlayer
{
    /// <summary>
    /// InitializeComponents looks up every node this control uses by id in the named scene
    /// resource, and most methods below use those nodes without null checks.
    /// </summary>
    [SceneResource("Popups/Video/videoContent.object")]
    public class VideoContent : UiControl
    {
        public static class States
        {
            public const string ShareOn = "shareOn";
            public const string ShareOff = "shareOff";
            public const string Default = "default";
            public const string ToReplay = "to_replay";
            public const string ToDefault = "to_default";
            public const string Off = "off";
            public const string Transparent = "transparent";
            public const string Visible = "visible";
            public const string Up = "up";
            public const string On = "on";
        }
        protected readonly Game Game;
        protected readonly IWebLoader WebLoader;
        protected readonly UserSettings UserSettings;
        private readonly IVideoViewFactory _videoViewFactory;
        /// <summary>
        /// Read by InitializePlayerAsync, OnVideoEnded and ReplayVideoAsync. If SetMode is never
        /// called, the enum's default value applies.
        /// </summary>
        private VideoPlayerMode _videoPlayerMode;
        private VideoUrl _url;

        /// <summary>
        /// Set just before OnClose when a tap on the video closes the popup, so an owner can tell a
        /// tap close from a failure close. Nothing in this class resets it.
        /// </summary>
        public bool IsVideoClicked { get; private set; }

        protected Evtero.Scene.V3.ControlNode _videoStates;
        protected Evtero.Scene.V3.ControlNode _uiControls;
        protected Evtero.Scene.V3.ControlNode _timerStates;
        protected Evtero.Scene.V3.Widgets.WidgetNode _videoPlaceholderShort;
        protected Evtero.Scene.V3.ControlNode _playChbxStates;
        protected Evtero.Scene.V3.Widgets.CheckBoxNode _soundChbx;
        protected Evtero.Scene.V3.Widgets.ButtonNode _replayBtn;
        protected Evtero.Scene.V3.Widgets.ButtonNode _shareBtn;
        protected Evtero.Scene.V3.ControlNode _skipPlaceholder;
        protected Evtero.Scene.V3.MultilineBitmapTextNode _minutes;
        protected Evtero.Scene.V3.MultilineBitmapTextNode _seconds;
        protected Evtero.Scene.V3.Widgets.CheckBoxNode _playChbx;

        /// <summary>
        /// Raised through HandleClose, on a tap over the video in the tap-to-close modes or on a
        /// player failure.
        /// </summary>
        public event Action OnClose;
        /// <summary>
        /// Null until the factory returns a view. PlayVideo, PauseVideo and ReplayVideoAsync use it
        /// without ?., so they need a successful load first.
        /// </summary>
        private IVideoView _videoContent;
        private int _videoInitDelay;

        public VideoContent(Evtero.Scene.V3.AbstractNode rootNode, Game game, IWebLoader webLoader, UserSettings userSettings, IVideoViewFactory videoViewFactory)
            : base(rootNode)
        {
            this.Game = game;
            this.WebLoader = webLoader;
            this.UserSettings = userSettings;
            this._videoViewFactory = videoViewFactory;
        }

        /// <summary>
        /// Autoloop never shows the replay UI, so the controls are reset to default only in the
        /// other modes.
        /// </summary>
        public Task ReplayVideoAsync()
        {
            if (_videoPlayerMode != VideoPlayerMode.Autoloop)
            {
                ReplayButtonShow(false);
            }
            return _videoContent.ReplayVideoAsync();
        }

        public void PlayVideo()
        {
            _videoContent.PlayVideo();
        }

        public void PauseVideo()
        {
            _videoContent.PauseVideo();
        }

        public void StopVideo()
        {
            _videoContent?.StopVideo();
            ReplayButtonShow(false);
        }

        /// <summary>
        /// Stores the URL and delay for GetVideoViewAsync. If the factory yields null, the task
        /// ends with nothing wired, and LoadAsync later returns false.
        /// </summary>
        public Task LoadVideoUrlAsync(VideoUrl url, int videoInitDelay = 0, CancellationToken cancellationToken = default(CancellationToken))
        {
            _url = url;
            _videoInitDelay = videoInitDelay;
            
            return InitializePlayerAsync(cancellationToken);
        }

        private async Task InitializePlayerAsync(CancellationToken cancellationToken)
        {
            _videoContent = await GetVideoViewAsync(cancellationToken);
            if (_videoContent == null)
            {
                return;
            }
            _shareBtn.Visible = false;
            var videoPlaceholder = _videoPlaceholderShort;
            _videoContent.Node.BoundingRect = videoPlaceholder.BoundingRect;
            _videoContent.Node.Initialize();
            _videoContent.OnVideoFailed += OnVideoFailed;
            _videoContent.OnVideoEnded += OnVideoEnded;
            _videoContent.OnVideoCorrupted += OnVideoCorrupted;
            _videoContent.OnTimerUpdated += OnTimerUpdated;
            videoPlaceholder.AddChild(_videoContent.Node);
            videoPlaceholder.Disabled = false;
            // The rectangle starts at 0,0 and has the placeholder's width and height, so the touch
            // area spans the whole video.
            videoPlaceholder.TouchableArea = new Evtero.Rectangle(0, 0, videoPlaceholder.BoundingRect.Width, videoPlaceholder.BoundingRect.Height);
            // Autoloop hides the overlay. The other modes tick the sound box, hook the replay
            // button but leave it untouchable until a video ends, and show the timer.
            if (_videoPlayerMode == VideoPlayerMode.Autoloop)
            {
                UiControls_Off();
            }
            else
            {
                _soundChbx.Checked = true;
                _replayBtn.Clicked += ReplayBtnOnClicked;
                _replayBtn.AcceptTouch = false;
                TimerStates_On();
            }

            // In these three modes, releasing a touch anywhere on the video closes the popup.
            // Other modes add no close handler to the video area.
            if (_videoPlayerMode == VideoPlayerMode.UserAction
                || _videoPlayerMode == VideoPlayerMode.Autoloop 
                || _videoPlayerMode == VideoPlayerMode.HideReplayBtn)
            {
                videoPlaceholder.TouchEvent += (o, e) => e.FilterEvent<Evtero.Events.UpEvent>(() =>
                {
                    IsVideoClicked = true;
                    HandleClose();
                });
            }

            _soundChbx.Clicked += () => _videoContent.EnableVideoSound(_soundChbx.Checked);
            // The play box is inverted: Checked means paused, so a click that checks it pauses and
            // one that clears it resumes.
            _playChbx.Clicked += () =>
            {
                if (_playChbx.Checked)
                {
                    PauseVideo();
                }
                else
                {
                    PlayVideo();
                }
            };
        }

        /// <summary>
        /// duration is in milliseconds. For example, 125000 gives 00:02:05, shown as "02" minutes
        /// and "05" seconds.
        /// </summary>
        private void OnTimerUpdated(long duration)
        {
            var timeSpan = TimeSpan.FromMilliseconds(duration);
            _minutes.ChangeText(timeSpan.ToString("mm"));
            _seconds.ChangeText(timeSpan.ToString("ss"));
        }

        protected Task<IVideoView> GetVideoViewAsync(CancellationToken cancellationToken)
        {
            // Sound is forced on and tied to UserSettings. A null result from the factory is
            // treated as no video.
            return _videoViewFactory.CreateAsync(Game, _url, _videoInitDelay, VideoSoundOptions.CreateWithForcedSoundEnabled(UserSettings), WebLoader, cancellationToken);
        }

        /// <summary>
        /// A corrupted stream is replayed from the start instead of closing the popup.
        /// </summary>
        protected virtual async void OnVideoCorrupted()
        {
            await _videoContent.ReplayVideoAsync();
        }

        /// <summary>
        /// Autoloop restarts, Default shows the replay button, and HideReplayBtn or any other mode
        /// hides the play checkbox.
        /// </summary>
        protected virtual void OnVideoEnded()
        {
            if (_videoPlayerMode == VideoPlayerMode.Autoloop)
            {
                ReplayVideoAsync();
                return;
            }
            else if (_videoPlayerMode == VideoPlayerMode.HideReplayBtn)
            {
                PlayChbxStates_Off();
                return;
            }

            if (_videoPlayerMode == VideoPlayerMode.Default)
            {
                ShowReplay();
                return;
            }
            PlayChbxStates_Off();
        }

        /// <summary>
        /// Any load or playback error closes the popup. The error text is not used here.
        /// </summary>
        protected virtual void OnVideoFailed(string error)
        {
            HandleClose();
        }
        
        protected virtual void HandleClose()
        {
            OnClose?.Invoke();
        }

        public void SetMode(VideoPlayerMode videoPlayerMode)
        {
            _videoPlayerMode = videoPlayerMode;
        }

        /// <summary>
        /// Returns false when no view exists (nothing loaded yet, or the factory gave null).
        /// Otherwise it sets the frame bounds before optional playback and returns true at once.
        /// </summary>
        public Task<bool> LoadAsync(bool playVideo = true, CancellationToken token = default(CancellationToken))
        {
            if (_videoContent != null)
            {
                _videoContent.SetFrameBounds();
                if (playVideo)
                {
                    PlayVideo();
                }
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// These fall back to 0 or false while no view exists, so they can be read before loading.
        /// </summary>
        public float VideoDuration => _videoContent?.VideoDuration ?? 0;

        public int PlayLengthSeconds => _videoContent?.PlayLengthSeconds ?? 0;

        public int ReplayLengthSeconds => _videoContent?.ReplayLengthSeconds ?? 0;

        public bool IsVideoPlaying => _videoContent?.IsVideoPlaying ?? false;
        
        public bool Initialized => _videoContent?.Initialized ?? false;

        private async void ReplayBtnOnClicked()
        {
            ReplayButtonShow(false);
            await _videoContent.ReplayVideoAsync();
        }

        /// <summary>
        /// Touch is exclusive: true makes only replay touchable, and false makes only the sound and
        /// play boxes touchable.
        /// </summary>
        private void ReplayButtonShow(bool enable)
        {
            if (enable)
            {
                UiControls_ToReplay();
            }
            else
            {
                UiControls_ToDefault();
            }
            _replayBtn.AcceptTouch = enable;
            _soundChbx.AcceptTouch = !enable;
            _playChbx.AcceptTouch = !enable;
        }

        protected virtual void ShowReplay()
        {
            ReplayButtonShow(true);
        }

        /// <summary>
        /// Each of these helpers sends one event from States to the named node's state machine.
        /// </summary>
        public void UiControls_ShareOn()
        {
            _uiControls.StateMachine.SendEvent(States.ShareOn);
        }
        
        public void UiControls_ShareOff()
        {
            _uiControls.StateMachine.SendEvent(States.ShareOff);
        }
        
        public void UiControls_Default()
        {
            _uiControls.StateMachine.SendEvent(States.Default);
        }
        
        public void UiControls_ToReplay()
        {
            _uiControls.StateMachine.SendEvent(States.ToReplay);
        }

        public void UiControls_ToDefault()
        {
            _uiControls.StateMachine.SendEvent(States.ToDefault);
        }
        
        public void UiControls_Off()
        {
            _uiControls.StateMachine.SendEvent(States.Off);
        }

        public void PlayChbxStates_Transparent()
        {
            _playChbxStates.StateMachine.SendEvent(States.Transparent);
        }

        public void PlayChbxStates_Visible()
        {
            _playChbxStates.StateMachine.SendEvent(States.Visible);
        }

        public void PlayChbxStates_Off()
        {
            _playChbxStates.StateMachine.SendEvent(States.Off);
        }

        public void PlayChbx_Up()
        {
            _playChbx.StateMachine.SendEvent(States.Up);
        }

        public void SoundChbx_Up()
        {
            _soundChbx.StateMachine.SendEvent(States.Up);
        }

        public void ReplayBtn_Up()
        {
            _replayBtn.StateMachine.SendEvent(States.Up);
        }

        public void ReplayBtn_Off()
        {
            _replayBtn.StateMachine.SendEvent(States.Off);
        }
        
        public void ShareBtn_Up()
        {
            _shareBtn.StateMachine.SendEvent(States.Up);
        }

        public void TimerStates_Off()
        {
            _timerStates.StateMachine.SendEvent(States.Off);  
        }

        public void TimerStates_On()
        {
            _timerStates.StateMachine.SendEvent(States.On);
        }
        
        /// <summary>
        /// Child nodes are looked up under parents found earlier in this method, so this lookup
        /// order has to stay. The base call runs last.
        /// </summary>
        protected override void InitializeComponents()
        {
            _videoStates = _sceneObject.FindById<Evtero.Scene.V3.ControlNode>("videoStates");
            _uiControls = _sceneObject.FindById<Evtero.Scene.V3.ControlNode>("UiControls");
            _timerStates = _sceneObject.FindById<Evtero.Scene.V3.ControlNode>("timerStates");
            _videoPlaceholderShort = _videoStates.FindById<Evtero.Scene.V3.Widgets.WidgetNode>("VideoPlaceholderShort");
            _playChbxStates = _uiControls.FindById<Evtero.Scene.V3.ControlNode>("PlayChbxStates");
            _soundChbx = _uiControls.FindById<Evtero.Scene.V3.Widgets.CheckBoxNode>("SoundChbx");
            _replayBtn = _uiControls.FindById<Evtero.Scene.V3.Widgets.ButtonNode>("ReplayBtn");
            _shareBtn = _uiControls.FindById<Evtero.Scene.V3.Widgets.ButtonNode>("shareBtn");
            _skipPlaceholder = _uiControls.FindById<Evtero.Scene.V3.ControlNode>("skipPlaceholder");
            _minutes = _timerStates.FindById<Evtero.Scene.V3.MultilineBitmapTextNode>("minutes");
            _seconds = _timerStates.FindById<Evtero.Scene.V3.MultilineBitmapTextNode>("seconds");
            _playChbx = _playChbxStates.FindById<Evtero.Scene.V3.Widgets.CheckBoxNode>("PlayChbx");

            base.InitializeComponents();
        }
    }
}
