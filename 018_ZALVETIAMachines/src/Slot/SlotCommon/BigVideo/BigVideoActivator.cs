/*
 * Plays large per-icon video animations over the reels. BigVideoActivator turns an icon index and
 * a two-digit animation number into a scene path and passes it to a view. BigVideoActivatorView
 * loads that scene into a holder, places it at the icon's cell and moves its state machine between
 * "play" and "default". It holds at most one video scene at a time: Start or AnimationDuration
 * load a scene if none is held, and Stop or UnLoadVideoScene detach it.
 */
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using Evtero;
using Evtero.Components;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Slot.SlotCommon.BigVideo
{
    public class BigVideoActivator : IReelAnimationActivator
    {
        /// <summary>
        /// {0} is the corrected icon index, {1} the tens part of the animation number and {2} its
        /// units digit.
        /// </summary>
        private const string BIG_VIDEO_PATH_PATTERN = "slot/icons/icon_{0}/{2}_{1}.object";

        private readonly IBigVideoActivatorView _view;

        public ReelEngine Engine { get; set; }



        public BigVideoActivator(ReelEngine engine, IBigVideoActivatorView view)
        {
            Engine = engine;
            _view = view;
        }



        public void Start(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            var scenePath = GetScenePath(iconIndex, animationNum);

            _view.Start(reelNum, iconPosition, scenePath);
        }

        public float AnimationDuration(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            var scenePath = GetScenePath(iconIndex, animationNum);

            return _view.AnimationDuration(reelNum, iconPosition, scenePath);
        }

        /// <summary>
        /// The arguments are not used, because the view holds a single scene.
        /// </summary>
        public void Stop(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            _view.Stop();
        }



        protected virtual string GetScenePath(int iconIndex, int animationNum)
        {
            // For example, animationNum 23 gives animVersion 3 and version 2, so icon 7 maps to
            // "slot/icons/icon_7/3_2.object".
            var animVersion = animationNum % 10;
            var version = (animationNum - animVersion) / 10;

            return string.Format(
                BIG_VIDEO_PATH_PATTERN,
                GetCorrectedIconIndex(iconIndex),
                version,
                animVersion
            );
        }

        /// <summary>
        /// Identity here. A subclass overrides it to point an icon at another icon's asset folder.
        /// </summary>
        protected virtual int GetCorrectedIconIndex(int iconIndex)
        {
            return iconIndex;
        }

        public void Deinitialize()
        {
            _view.UnLoadVideoScene();
        }
    }

    internal class BigVideoActivatorView : IBigVideoActivatorView
    {
        private const string PLAY_STATE = "play";
        private const string DEFAULT_STATE = "default";

        private readonly Vector2D _symbolSize;
        private readonly LoadContext _context;

        private readonly GameComponent _bigVideoHolder;
        private GameComponent _videoScene;


        public BigVideoActivatorView(Vector2D symbolSize,
                                     LoadContext context,
                                     GameComponent bigVideoHolder)
        {
            _symbolSize = symbolSize;
            _context = context;
            _bigVideoHolder = bigVideoHolder;
        }

        public void Start(int reelNum, int iconPosition, string scenePath)
        {
            LoadVideoScene(reelNum, iconPosition,  scenePath);
            // The null-conditional covers a path whose scene failed to load.
            _videoScene?.GetStateMachine().SendEvent(new ParamEvent<string>(PLAY_STATE));
        }

        public float AnimationDuration(int reelNum, int iconPosition, string scenePath)
        {
            LoadVideoScene(reelNum, iconPosition, scenePath);
            // Returns the play state's enter-action duration in milliseconds, or 0 when the scene,
            // state or action is missing. The scene loaded here stays attached, and a later Start
            // reuses it.
            return _videoScene == null ? 0f : _videoScene.GetStateMachine().FindStateById<AbstractState>(PLAY_STATE)?.EnterAction?.DurationInMilliseconds ?? 0f;
        }

        public void Stop()
        {
            _videoScene?.GetStateMachine().SendEvent(new ParamEvent<string>(DEFAULT_STATE));
            UnLoadVideoScene();
        }

        public void UnLoadVideoScene()
        {
            // Detaches the scene without destroying it. Clearing the field lets the next Start or
            // AnimationDuration load a scene again.
            _bigVideoHolder?.RemoveChild(_videoScene, ComponentRemoveMode.Detach_ButDoNotDestroy);
            _videoScene = null;
        }

        private void LoadVideoScene(int reelNum, int iconPosition, string scenePath)
        {
            // A scene already held is reused, even when a different path is passed.
            if (_videoScene != null)
                return;

            _videoScene = LoadScene(_context.ResourceFactory, scenePath);

            if (_videoScene == null)
                return;
  
            // Added to the holder before it is positioned, so the position set next is relative to
            // the holder.
            _bigVideoHolder.AddChild(_videoScene);

            CorrectVideoPosition(_videoScene, reelNum, iconPosition);
        }

        private GameComponent LoadScene(IResourceFactory resourceFactory, string sceneFile)
        {
            return ZALVETIA.Machines.Shared.Utils.Load(resourceFactory, sceneFile, _context.SlotParams.SceneVersion);
        }

        private void CorrectVideoPosition(GameComponent videoScene, int reelNum, int iconPosition)
        {
            // For example, reel 2 at icon position 1 with a 100×120 symbol gives (200, 120).
            var position = new Vector2D(_symbolSize.X * reelNum, _symbolSize.Y * iconPosition);
            videoScene.GetTransformModel().Position = position;
        }
    }
}
