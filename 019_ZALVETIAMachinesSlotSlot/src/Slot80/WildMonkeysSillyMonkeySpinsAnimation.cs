/*
 * Plays the feature that turns low icons into wilds. For each stopped icon in the response that is
 * listed for wild transformation, it builds a timed action: play the shared transform sound, start
 * the icon's default-state animation, substitute icon 99 in the engine shortly before that
 * animation ends, then set the entity's drawable index to 99. Reels start at fixed delays and run
 * in parallel with a feature video, with background music lowered before and restored after.
 * Substitute entities are then removed and all animations stopped. Initialize must run first, and
 * when no icon qualifies neither the video nor the sequence plays.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Entities;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysSillyMonkeySpinsAnimation : WildMonkeysAnimationBase
    {
        /// <summary>
        /// Start delay in milliseconds per reel index: reel 0 starts after 3900 ms and reel 4 after
        /// 1060 ms. The table covers reel indexes 0 to 4 only.
        /// </summary>
        private static readonly int[] REEL_ANIMATION_DELAY = new[] { 3900, 3400, 2600, 2000, 1060 };

        private const string FEATURE_SCENE_PATH = "slot/features/random.object";
        private const string FEATURE_VIDEO_ID = "gorila_wilds_video";
        private const string LOW_TO_WILDS_ID = "low_to_wilds";
        
        /// <summary>
        /// Milliseconds before the end of the transform animation at which the substitute is shown;
        /// the drawable switch follows at the very end.
        /// </summary>
        private const int SHOW_SUBSTITUTE_TIME_OFFSET = 100;
        private readonly WildMonkeysFreeSpinsBgSoundComponent _freeSpinsBgSoundComponent;
        private BaseReelsGame _reelsGame;
        private ReelEngine _reelEngine;
        private IIconModel _iconModel;
        private Index _drawableIndex;
        private SoundPlayerNode _transformSound;

        public WildMonkeysSillyMonkeySpinsAnimation(LoadContext context, WildMonkeysFreeSpinsBgSoundComponent freeSpinsBgSoundComponent)
            : base(context)
        {
            _freeSpinsBgSoundComponent = freeSpinsBgSoundComponent;
        }

        public void Initialize(BaseReelsGame reelsGame)
        {
            _reelsGame = reelsGame;
            _reelEngine = reelsGame.ReelEngine;
            _iconModel = _context.GameEnvironment.IconModel;
            _drawableIndex = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            // Takes the first sound player under the "low_to_wilds" node; Linq First throws if
            // there is none.
            _transformSound = _gameScene.FindById<AbstractNode>(LOW_TO_WILDS_ID).FindByType<SoundPlayerNode>().First();
        }

        private AbstractIntervalAction GetTransformActions(SpinResponse response)
        {
            var reelActions = new List<AbstractIntervalAction>();
            // Reels are walked from last to first, but all reel actions run in parallel, so timing
            // comes only from REEL_ANIMATION_DELAY.
            for (var reel = response.ViewReels.Count - 1; reel >= 0; reel--)
            {
                var iconActions = new List<AbstractIntervalAction>();
                for (int iconInReel = 0; iconInReel < response.ViewReels[reel].Count; iconInReel++)
                {
                    var iconIndex = response.ViewReels[reel][iconInReel];
                    if (WildMonkeysConstants.TRANSFORM_TO_WILD_ICONS_INDEXES.Contains(iconIndex))
                    {
                        // Copied into locals declared inside the loop body because the lambdas
                        // below capture them, and a for-loop variable is one variable shared by
                        // every iteration.
                        var reelIndex = reel;
                        var lineIndex = iconInReel;
                        var iconEntity = _reelEngine.GetStopedEntity(reelIndex, lineIndex);
                        // The duration comes from the default-state action of the model's animated
                        // icon for reel 0, which is copy 0, and is used for every reel.
                        var transformAnimDuration = _iconModel.Icon(iconIndex, true)
                            .GetActions()[ReelEngineNames.DefaultStateName]
                            .DurationInMilliseconds;
                        iconActions.Add(new FuncIntervalAction(() => _transformSound.Stop()));
                        iconActions.Add(new FuncIntervalAction(() =>  _transformSound.Play()));
                        iconActions.Add(new FuncIntervalAction(() => _reelEngine.StartAnimation(iconEntity, ReelEngineNames.DefaultStateName)));
                        // With a 1000 ms transform, the engine substitutes icon 99 at 900 ms and
                        // the entity's drawable index becomes 99 at 1000 ms. The icon model
                        // registers the gold icon under index 99.
                        iconActions.Add(new SequenceInterval(
                            new EmptyIntervalAction(transformAnimDuration - SHOW_SUBSTITUTE_TIME_OFFSET),
                            new FuncIntervalAction(() => _reelsGame.ReelEngine.SubstituteEntity(reelIndex, lineIndex, iconIndex, 99)),
                            new EmptyIntervalAction(SHOW_SUBSTITUTE_TIME_OFFSET),
                            new FuncIntervalAction(() => iconEntity.Set(_drawableIndex, 99))
                            ));
                    }
                }

                // A reel with no transforming icon adds no action, so it neither delays nor plays
                // anything.
                if (iconActions.Any())
                {
                    reelActions.Add(new SequenceInterval(
                            new EmptyIntervalAction(REEL_ANIMATION_DELAY[reel]),
                            new ParallelInterval(iconActions)
                        )
                    );
                }
            }

            if (reelActions.Any())
            {
                // The mode id is captured now, so both sound calls use this response's value when
                // the sequence runs.
                var freeSpinModeId = response.freeSpinModeId;
                return    new SequenceInterval(
                    new FuncIntervalAction(() => _freeSpinsBgSoundComponent.LowSound(freeSpinModeId)),
                    GetHoldSpinButtonAction(),        
                    new ParallelInterval(reelActions),
                    new FuncIntervalAction(() => _reelEngine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker)),
                    new FuncIntervalAction(()=> _reelEngine.StopAllAnimations()),
                    new FuncIntervalAction(()=> _freeSpinsBgSoundComponent.PlayFreeSpinsBgSound(freeSpinModeId)));
            }

            // Returning null tells StartAnimation there is nothing to play.
            return null;
        }




        public Task StartAnimation(SpinResponse response)
        {
            var transforms = GetTransformActions(response);
            if (transforms == null)
            {
                // An already completed task is returned so callers can await either way; the
                // feature video is skipped.
                return Task.FromResult(Unit.Nothing);
            }
            return StartActionAsync(_gameScene, new ParallelInterval(
                ShowVideoActions(FEATURE_SCENE_PATH, FEATURE_VIDEO_ID),
                transforms
                ));
        }
    }

}
