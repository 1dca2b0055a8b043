/*
 * Runs a dancing wild over whole reels during respins, built on SceneObject nodes. Load caches
 * context services and sizes the holder array; ProcessEnvironment, which must follow it, locates
 * the per-reel wild holders, loads the dancer scene and registers the dancer with one
 * CabaretRougeWildActivator kept in MachineEnvironment. Run inspects the last stopped reel, shows
 * the dancer and sends respin Start, then sends End once respins finish, while
 * InitGameOnParamedEntering rebuilds dancers when a session resumes inside respins. Subclasses
 * provide the scene number, icon index and trigger rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
    [Obsolete("Deprecated. Need delete when 116 slot converted to v3")]
    public abstract class CabaretRougeBaseDancersComponentV2 : EnvironmentComponent, IRunnerComponent
    {
        protected GameComponent _slotScene;
        private Game _game;
        private IResourceFactory _resourceFactory;
        protected IGraphicsSlotParams _slotParams;
        /// <summary>
        /// Holder per column, found by ProcessEnvironment under names of the form wildHolder_reel
        /// plus column number.
        /// </summary>
        protected SceneObject[] _reelsPoints;
        protected CabareRougeReferenceObjectV2 _referenceObject;
        protected SceneObject _dancer;
        protected SceneObject _scene;
        /// <summary>
        /// Built once in ProcessEnvironment; DancerAction returns this same instance whenever
        /// dancers exist.
        /// </summary>
        private SequenceInterval _girlWalkAction;
        protected ReelEngine _reelEngine;
        protected Index _drawIdx;
        /// <summary>
        /// The reel 0 holder that parents the reference object; its DrawOrder goes to int.MaxValue
        /// while the dancer is visible and back to its captured value before each walk.
        /// </summary>
        private SceneObject _startPoint;
        protected GameComponent _soundsScene;
        protected ISoundPlayerWrapper _bgAppearSound;
        protected ISoundPlayerWrapper _dancerSound;

        /// <summary>
        /// PathIndex fills the placeholder, e.g. 3 gives slot/wild/wild3.object.
        /// </summary>
        private const string SCENE_PATH = "slot/wild/wild{0}.object";

        /// <summary>
        /// Holds the value static; posted to the dancer when a walk finishes.
        /// </summary>
        protected const string DEFAULT_PATTERN = "static";

        /// <summary>
        /// Holds the value default; posted to the dancer after the appear animation.
        /// </summary>
        protected const string STATIC_PATTERN = "default";

        protected abstract int PathIndex { get; }

        protected abstract int IconIndex { get; }
        /// <summary>
        /// Rule on the last column's icons that lets Run show the dancer.
        /// </summary>
        protected abstract bool IsNeedRun(List<int> lastReel);

        public override void Load(LoadContext context)
        {
            _slotScene = context.Scene;
            _slotParams = context.SlotParams;
            _resourceFactory = context.ResourceFactory;
            _game = context.Game;
            // Allocated here and filled in ProcessEnvironment, so Load has to come first.
            _reelsPoints = new SceneObject[_slotParams.SlotColumns];
            _soundsScene = context.SoundsScene;
        }

        public override void Subscribe()
        {
            base.Subscribe();

            GameStateMachine.InitGame.ParamedEntering += InitGameOnParamedEntering;
        }
        public override void Unsubscribe()
        {
            // Detaching is skipped when GameStateMachine is already null.
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntering -= InitGameOnParamedEntering;
            }
        }
        public override void ProcessEnvironment()
        {
            _reelEngine = MachineEnvironment.ReelEngine;
            _drawIdx = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            for (var i = 0; i < _reelsPoints.Length; i++)
            {
                var reelPoint = _slotScene.FindById<SceneObject>(string.Format("wildHolder_reel{0}", i));
                _reelsPoints[i] = reelPoint;
            }

            _startPoint = _reelsPoints[0];
            // Saved before anything changes it, so each walk can return to the original layering.
            var walkDrawOrder = _startPoint.DrawOrder;
            _scene = _resourceFactory.Load<SceneObject>(string.Format(SCENE_PATH, PathIndex));
            _dancer = _scene.FindById<SceneObject>("wild");
            // The reference object takes the dancer scene and all holders, sits under the reel 0
            // holder and stays hidden until dancers are added.
            _referenceObject = new CabareRougeReferenceObjectV2(_game, _scene, _reelsPoints);
            _referenceObject.AddChild(_scene);
            _startPoint.AddChild(_referenceObject);
            Utils.SetVisibility(_referenceObject, false);
            // Final walk step: posts DEFAULT_PATTERN, puts the holder on top and has the reference
            // object recompute positions.
            var setStaticPatter = new FuncIntervalAction(() =>
            {
                _dancer.PostStateMachineEvent(DEFAULT_PATTERN);
                _startPoint.DrawOrder = int.MaxValue;
                _referenceObject.UpdatePositions();
            });
            var resetDrawOrder = new FuncIntervalAction(() =>
            {
                _startPoint.DrawOrder = walkDrawOrder;
            });
            // Steps run in order: restore draw order, post walk and wait for it, then the final
            // step.
            _girlWalkAction = new SequenceInterval(resetDrawOrder, _dancer.PostStateMachineEventAndWait("walk"), setStaticPatter);
            // The first component here creates and stores the activator; any later one finds and
            // reuses it, so every dancer registers with one activator holding the first dancer
            // sound.
            var wildActivatorR = MachineEnvironment.WildActivator as CabaretRougeWildActivator;
            var bgAppear = _soundsScene.BfSearch<SceneObject>("girl_bg_anim");
            // Each sound wraps the first child of its node; the background node is located by
            // breadth-first search.
            _bgAppearSound = bgAppear.Children[0].ToSoundWrapper();
            var dancerSound = _soundsScene.FindById<SceneObject>("girl_dance");
            _dancerSound = dancerSound.Children[0].ToSoundWrapper();
            if (wildActivatorR == null)
            {
                wildActivatorR = new CabaretRougeWildActivator(_reelEngine, _dancerSound);
                MachineEnvironment.WildActivator = wildActivatorR;
            }
            wildActivatorR.AddDancer(IconIndex, _dancer);
        }
        /// <summary>
        /// Once respins are over and a transform is pending, hides and empties the reference object
        /// and rewrites reel 0.
        /// </summary>
        protected virtual void ToMakeRequestOnTriggered(Event @event)
        {
            if (IsFinishRespin)
            {
                ClearAndApplyShift(IconIndex, 0);
            }
        }
        private void InitGameOnParamedEntering(SpinResponse current, SpinResponse previous)
        {
            // Uses Stop.CurrentResponse instead of the arguments; restoration happens only with
            // respins remaining.
            var response = GameStateMachine.Stop.CurrentResponse;
            if (response.ReSpinCount > 0)
            {
                IsRecoveryRespins(response.ViewReels);
            }
        }

        /// <summary>
        /// Each reel whose icons all equal IconIndex gets a dancer; an empty reel passes because
        /// both counts are 0. IconIndex 13 with [[13,13],[13,2]] adds a dancer on reel 0 only.
        /// Start goes out once if any reel matched.
        /// </summary>
        protected virtual bool IsRecoveryRespins(List<List<int>> viewReels)
        {
            bool result = false;
            for (int i = 0; i < viewReels.Count; i++)
            {
                var reel = viewReels[i];
                if (reel.Count(icon => icon == IconIndex) == reel.Count)
                {
                    _referenceObject.AddDancer(i);
                    result = true;
                }
            }
            if (result)
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<CabaretRougeRespins.Start>();
            }
            return result;
        }

        protected void ClearAndApplyShift(int iconIndex, int reelIndex)
        {
            Clear();
            ApplyShift(iconIndex, reelIndex);
        }
        /// <summary>
        /// Walks the rows of one stopped reel, stopping animation and then rewriting the drawable
        /// index; missing entities are skipped.
        /// </summary>
        protected void ApplyShift(int iconIndex, int reelIndex)
        {
            for (int i = 0; i < _slotParams.SlotRows; i++)
            {
                var entity = _reelEngine.GetStopedEntity(reelIndex, i);
                if (entity != null)
                {
                    _reelEngine.StopAnimation(entity, string.Empty);
                    SetDrawId(i, iconIndex, entity);
                }
            }
        }

        /// <summary>
        /// Row 0 receives the combined index from iconIndex and the size of the super symbol
        /// matching IconIndex, set only when different; other rows receive -1. Without a matching
        /// super symbol row 0 is untouched.
        /// </summary>
        private void SetDrawId(int slotRow, int iconIndex, Entity entity)
        {
            if (slotRow == 0)
            {
                var superSymbol = _slotParams.SuperSymbols.FirstOrDefault(item => item.Index == IconIndex);
                if (superSymbol != null)
                {
                    var reelEntityId = Symbol.GetComplexIndex(iconIndex, superSymbol.Height, superSymbol.Width);
                    if (entity.Get<int>(_drawIdx) != reelEntityId)
                    {
                        entity.Set<int>(_drawIdx, reelEntityId);
                        return;
                    }
                }
            }
            else
            {
                entity.Set<int>(_drawIdx, -1);
            }
        }

        private void Clear()
        {
            Utils.SetVisibility(_referenceObject, false);
            _referenceObject.Positions.Clear();
        }

        /// <summary>
        /// Requires zero respins left and a pending transform on the reference object.
        /// </summary>
        protected bool IsFinishRespin
        {
            get
            {
                return GameStateMachine.Stop.CurrentResponse.ReSpinCount == 0
                       && _referenceObject.IsNeedTransform;
            }
        }

        /// <summary>
        /// The existing action is captured immediately, but the parallel pair is created only when
        /// the transition asks for it, so DancerAction reflects dancers present at play time.
        /// </summary>
        protected void AddAnimation(AbstractTransition transition)
        {
            var currentAnimation = transition.Action;
            transition.SetLazyAnimation(() => new ParallelInterval(DancerAction, currentAnimation));
        }

        public AbstractIntervalAction DancerAction
        {
            get
            {
                // Yields the shared walk sequence if dancers exist, else a new empty action.
                return _referenceObject.IsHaveDancers ? (AbstractIntervalAction)_girlWalkAction : new EmptyIntervalAction();
            }
        }

        /// <summary>
        /// async void: the awaiter's AddRef and Release around the await, not the caller, hold the
        /// runner until the appear ends. End is checked afterwards regardless of the first branch.
        /// </summary>
        public virtual async void Run(Awaiter<bool> awaiter)
        {
            var response = GameStateMachine.Stop.CurrentResponse;
            // Index of the last column, e.g. 4 when there are five.
            var lastReel = response.ViewReels[_slotParams.SlotColumns - 1];
            if (IsNeedRun(lastReel) && response.ReSpinCount > 0)
            {
                awaiter.AddRef();
                // The appear animation is wrapped by PopupIsOpened and PopupIsClosed messages.
                MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsOpened>();
                await AppearDancer(awaiter);
                MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsClosed>();
                awaiter.Release();
            }
            if (IsFinishRespin)
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<CabaretRougeRespins.End>();
            }
        }

        /// <summary>
        /// Sends Start, adds a dancer at reel -1, puts the holder on top and sets drawable index 7
        /// on each stopped row of the last column, skipping rows with no entity, then hands back
        /// the background animation task.
        /// </summary>
        protected virtual Task AppearDancer(Awaiter<bool> awaiter)
        {
            MachineEnvironment.EventAggregator.SendMessageAsync<CabaretRougeRespins.Start>();
            _referenceObject.AddDancer(-1);
            _startPoint.DrawOrder = int.MaxValue;
            for (int i = 0; i < _slotParams.SlotRows; i++)
            {
                _reelEngine.GetStopedEntity(_slotParams.SlotColumns - 1, i)?.Set<int>(_drawIdx, 7);
            }
            return BgDancerAnimation(awaiter);
        }

        protected async Task BgDancerAnimation(Awaiter<bool> awaiter)
        {
            // Runs only while Positions has exactly one entry: plays the background sound, awaits
            // anim, then posts STATIC_PATTERN; otherwise finishes immediately. Its AddRef and
            // Release nest within the caller's.
            if (_referenceObject.Positions.Count == 1)
            {
                awaiter.AddRef();
                _bgAppearSound.Play();
                await _dancer.PostStateMachineEventAsync("anim");
                _dancer.PostStateMachineEvent(STATIC_PATTERN);
                awaiter.Release();
            }
        }

        /// <summary>
        /// Stops animations on each stopped row of each column.
        /// </summary>
        protected void StopAnimation()
        {
            for (int i = 0; i < _slotParams.SlotColumns; i++)
            {
                StopAnimation(i);
            }
        }

        protected void StopAnimation(int reelIndex)
        {
            for (int i = 0; i < _slotParams.SlotRows; i++)
            {
                var entity = _reelEngine.GetStopedEntity(reelIndex, i);
                if (entity != null)
                {
                    _reelEngine.StopAnimation(entity, string.Empty);
                }
            }
        }
    }
}
