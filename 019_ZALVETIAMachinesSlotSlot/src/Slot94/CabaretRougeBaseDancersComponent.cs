/*
 * Drives a dancing wild that covers whole reels during respins. Load caches the context services
 * and sizes the holder array, and ProcessEnvironment must run after it to find the per-reel wild
 * holders, load the dancer scene and register the dancer with a CabaretRougeWildActivator shared
 * through MachineEnvironment. Run checks the last reel of the stopped response, shows the dancer
 * and sends respin Start, and sends End once respins are over. InitGameOnParamedEntering restores
 * dancers when a game resumes mid-respin, while subclasses supply the scene number, the icon index
 * and the last-reel trigger rule.
 */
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
using Evtero.Events;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Machines;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
    public abstract class CabaretRougeBaseDancersComponent : EnvironmentComponent, IRunnerComponent
    {
        protected GameComponent _slotScene;
        private Game _game;
        private IResourceFactory _resourceFactory;
        protected IGraphicsSlotParams _slotParams;
        /// <summary>
        /// One wild holder node per reel column, filled by ProcessEnvironment from nodes named
        /// wildHolder_reel followed by the column number.
        /// </summary>
        protected AbstractNode[] _reelsPoints;
        protected CabareRougeReferenceObject _referenceObject;
        protected AbstractNode _dancer;
        protected AbstractNode _scene;
        /// <summary>
        /// Walk sequence built once in ProcessEnvironment and handed out by DancerAction whenever
        /// dancers are present.
        /// </summary>
        private SequenceInterval _girlWalkAction;
        protected ReelEngine _reelEngine;
        protected Index _drawIdx;
        /// <summary>
        /// The reel 0 holder; the reference object hangs under it, and its DrawOrder is raised to
        /// int.MaxValue while the dancer shows and restored before each walk.
        /// </summary>
        private AbstractNode _startPoint;
        protected GameComponent _soundsScene;
        protected ISoundPlayerWrapper _bgAppearSound;
        protected ISoundPlayerWrapper _dancerSound;

        /// <summary>
        /// Formatted with PathIndex, so PathIndex 2 loads slot/wild/wild2.object.
        /// </summary>
        private const string SCENE_PATH = "slot/wild/wild{0}.object";

        protected const string DEFAULT_PATTERN = "default";

        /// <summary>
        /// State machine event posted to the dancer at the end of its walk and after its appear
        /// animation.
        /// </summary>
        protected const string STATIC_PATTERN = "static";

        protected abstract int PathIndex { get; }

        protected abstract int IconIndex { get; }
        /// <summary>
        /// Decides from the last column's icons whether Run should show the dancer.
        /// </summary>
        protected abstract bool IsNeedRun(List<int> lastReel);

        public override void Load(LoadContext context)
        {
            _slotScene = context.Scene;
            _slotParams = context.SlotParams;
            _resourceFactory = context.ResourceFactory;
            _game = context.Game;
            // Sized to the column count here and filled later by ProcessEnvironment, so Load must
            // run first.
            _reelsPoints = new AbstractNode[_slotParams.SlotColumns];
            _soundsScene = context.SoundsScene;
        }

        public override void Subscribe()
        {
            base.Subscribe();

            GameStateMachine.InitGame.ParamedEntering += InitGameOnParamedEntering;
        }
        public override void Unsubscribe()
        {
            // GameStateMachine can be null at this point, in which case detaching is skipped.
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
                var reelPoint = _slotScene.FindById<AbstractNode>(string.Format("wildHolder_reel{0}", i));
                _reelsPoints[i] = reelPoint;
            }

            _startPoint = _reelsPoints[0];
            // Captured before any change so the walk can restore the scene's original layering.
            var walkDrawOrder = _startPoint.DrawOrder;
            _scene = _resourceFactory.Load<AbstractNode>(string.Format(SCENE_PATH, PathIndex));
            _dancer = _scene.FindById<AbstractNode>("wild");
            // The reference object owns the dancer scene and the reel holders; it is attached
            // under the reel 0 holder and starts hidden.
            _referenceObject = new CabareRougeReferenceObject(_game, _scene, _reelsPoints);
            _referenceObject.AddChild(_scene);
            _startPoint.AddChild(_referenceObject);
            Utils.SetVisibility(_referenceObject, false);
            // Ends the walk: switches the dancer to the static pattern, lifts the holder above
            // other nodes and lets the reference object refresh its positions.
            var setStaticPatter = new FuncIntervalAction(() =>
            {
                _dancer.PostStateMachineEvent(STATIC_PATTERN);
                _startPoint.DrawOrder = int.MaxValue;
                _referenceObject.UpdatePositions();
            });
            var resetDrawOrder = new FuncIntervalAction(() =>
            {
                _startPoint.DrawOrder = walkDrawOrder;
            });
            // Order matters: draw order is reset first, the walk event is posted and awaited, then
            // the static step runs.
            _girlWalkAction = new SequenceInterval(resetDrawOrder, _dancer.PostStateMachineEventAndWait("walk"), setStaticPatter);
            // Only the first component to get here creates the activator and stores it; later ones
            // reuse it, so all dancers share one activator built with the first component's dancer
            // sound.
            var wildActivatorR = MachineEnvironment.WildActivator as CabaretRougeWildActivator;
            var bgAppear = _soundsScene.BfSearch<AbstractNode>("girl_bg_anim");
            // Both sounds come from the first child of their sound node; the background node is
            // found by breadth-first search.
            _bgAppearSound = bgAppear.Children[0].ToSoundWrapper();
            var dancerSound = _soundsScene.FindById<AbstractNode>("girl_dance");
            _dancerSound = dancerSound.Children[0].ToSoundWrapper();
            if (wildActivatorR == null)
            {
                wildActivatorR = new CabaretRougeWildActivator(_reelEngine, _dancerSound);
                MachineEnvironment.WildActivator = wildActivatorR;
            }
            wildActivatorR.AddDancer(IconIndex, _dancer);
        }
        /// <summary>
        /// When respins have ended and a transform is pending, hides the reference object, forgets
        /// its positions and rewrites reel 0's symbols.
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
            // Reads Stop.CurrentResponse rather than the handler arguments; only a response with
            // respins left restores dancers.
            var response = GameStateMachine.Stop.CurrentResponse;
            if (response.ReSpinCount > 0)
            {
                IsRecoveryRespins(response.ViewReels);
            }
        }

        /// <summary>
        /// A reel counts when every icon equals IconIndex, and an empty reel counts too since 0
        /// equals 0. With IconIndex 12 and view reels [[12,12,12],[3,12,5]] only reel 0 gets a
        /// dancer. Start is sent once however many reels match.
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
        /// For each row of the stopped reel, stops any symbol animation before rewriting its
        /// drawable index; rows with no entity are skipped.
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
        /// Row 0 gets the combined index built from iconIndex and the height and width of the super
        /// symbol whose Index equals IconIndex, written only if it differs; every other row gets
        /// -1. With no such super symbol row 0 is left as it was.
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
        /// True only once no respins remain and the reference object reports a pending transform.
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
        /// Captures the transition's current action now but builds the parallel pair lazily, so
        /// DancerAction is evaluated when the transition plays, not when this is called.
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
                // Returns the same walk sequence instance each time dancers exist, otherwise a
                // fresh empty action.
                return _referenceObject.IsHaveDancers ? (AbstractIntervalAction)_girlWalkAction : new EmptyIntervalAction();
            }
        }

        /// <summary>
        /// Being async void, completion is tracked by the awaiter's reference count: AddRef before
        /// the await and Release after keep the runner waiting for the appear. The End check runs
        /// whether or not the dancer appeared.
        /// </summary>
        public virtual async void Run(Awaiter<bool> awaiter)
        {
            var response = GameStateMachine.Stop.CurrentResponse;
            // The last column, for example index 4 with five columns.
            var lastReel = response.ViewReels[_slotParams.SlotColumns - 1];
            if (IsNeedRun(lastReel) && response.ReSpinCount > 0)
            {
                awaiter.AddRef();
                // PopupIsOpened and PopupIsClosed bracket the appear animation.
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
        /// Sends Start, adds a dancer with -1 as its reel, raises the holder to the top and writes
        /// drawable index 7 into each stopped row of the last column, skipping rows without an
        /// entity, then returns the background animation task.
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
            // Only when Positions holds exactly one entry do the background sound and anim event
            // play; otherwise the task completes at once. Its AddRef and Release nest inside any
            // the caller holds.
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
        /// Stops symbol animations on every stopped row of every column.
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
