/*
 * Plays a single big-video scene for a super stack. The scene is loaded from a path built from the
 * icon index and the packed animation number, attached under the holder, and placed at the given
 * reel and row in symbol-size units. Start sends the play event and Stop sends the default event,
 * then unloads. AnimationDuration also loads the scene and reads its play state's enter action
 * duration. Only one scene is kept in _videoScene, so while one is loaded, calls with other
 * parameters reuse it until Stop or Deinitialize clears it.
 */
using ReelsEngine;

using Evtero;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Events;

using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    internal class BigVideoActivator : IReelAnimationActivator
    {
        private const string PLAY_STATE = "play";
        private const string DEFAULT_STATE = "default";
        /// <summary>
        /// {0} is the icon index, {1} the tens part and {2} the units part. Icon 7 with
        /// animationNum 34 gives "slot/icons/icon_7/4_3.object".
        /// </summary>
        private const string BIG_VIDEO_PATH_PATTERN = "slot/icons/icon_{0}/{2}_{1}.object";

        /// <summary>
        /// Used both as the event that starts playback and as the state whose duration is measured,
        /// so an override changes both together.
        /// </summary>
        protected virtual string PlayState
        {
            get
            {
                return PLAY_STATE;
            }
        }

        private readonly LoadContext _context;
        private readonly GameComponent _bigVideoHolder;

        public ReelEngine Engine { get; set; }

        private readonly Vector2D _symbolSize;

        private GameComponent _videoScene;

        public BigVideoActivator(ReelEngine engine, LoadContext context, GameComponent bigVideoHolder)
        {
            _context = context;
            _bigVideoHolder = bigVideoHolder;
            _symbolSize = engine.InternalConfig.SymbolSize;
            Engine = engine;
        }

        private void LoadVideoScene(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            // Ignoring the new parameters here means the first call decides which scene and
            // position are used.
            if (_videoScene != null)
                return;

            _videoScene = LoadScene(_context.ResourceFactory, GetScenePath(iconIndex, animationNum), _context.SlotParams.SceneVersion);
            // If loading fails, nothing is attached, Start sends no event and AnimationDuration
            // returns 0.
            if (_videoScene != null)
            {
                _bigVideoHolder.AddChild(_videoScene);
                CorrectVideoPosition(_videoScene, reelNum, iconPosition);
            }
        }

        public static GameComponent LoadScene(IResourceFactory resourceFactory, string sceneFile, ContentSystem.Scenes.SceneVersion sceneVersion)
        {
            return ZALVETIA.Machines.Shared.Utils.Load(resourceFactory, sceneFile, sceneVersion);
        }

        private void UnLoadVideoScene()
        {
            // _videoScene is cleared even when there is no holder, so the next call loads a fresh
            // scene.
            if (_bigVideoHolder != null)
                _bigVideoHolder.RemoveChild(_videoScene, ComponentRemoveMode.Deinitialize);
            _videoScene = null;
        }

        private void CorrectVideoPosition(GameComponent videoScene, int reelNum, int iconPosition)
        {
            // A 200x150 symbol at reel 2, row 1 is placed at (400, 150).
            var videoPos = new Vector2D(_symbolSize.X * reelNum, _symbolSize.Y * iconPosition);
            var transform = videoScene.GetTransformModel();
            transform.Position = videoPos;
        }

        public void Start(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            LoadVideoScene(reelNum, iconPosition, iconIndex, animationNum);

            if (_videoScene != null)
            {
                _videoScene.GetStateMachine().SendEvent(new ParamEvent<string>(PlayState));
            }
        }

        /// <summary>
        /// The arguments are ignored; whatever scene is loaded is reset and removed.
        /// </summary>
        public void Stop(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            if (_videoScene != null)
            {
                _videoScene.GetStateMachine().SendEvent(new ParamEvent<string>(DEFAULT_STATE));
            }

            UnLoadVideoScene();
        }

        public float AnimationDuration(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            LoadVideoScene(reelNum, iconPosition, iconIndex, animationNum);

            if(_videoScene == null)
                return 0;

            var state = _videoScene.GetStateMachine().FindStateById<AbstractState>(PlayState);
            // Duration comes only from the play state's enter action; a missing state or action
            // yields 0.
            return state != null && state.EnterAction != null ? state.EnterAction.DurationInMilliseconds : 0;
        }

        protected virtual string GetScenePath(int iconIndex, int animationNum)
        {
            // 34 splits into inner 4 and anim 3.
            int inner = animationNum % 10;
            int anim = (animationNum - inner) / 10;

            return string.Format(BIG_VIDEO_PATH_PATTERN, GetCorrectedIconIndex(iconIndex), anim, inner);
        }

        /// <summary>
        /// Identity hook that subclasses override to map icon indices onto scene folders.
        /// </summary>
        protected virtual int GetCorrectedIconIndex(int iconIndex)
        {
            return iconIndex;
        }

        public void Deinitialize()
        {
            UnLoadVideoScene();
        }
    }
}
