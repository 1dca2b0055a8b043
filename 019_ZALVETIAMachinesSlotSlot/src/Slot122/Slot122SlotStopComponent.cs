/*
 * Builds the reel-stop sequence for a spin in which wild icons on the regular engine start an
 * expand, transform and fly feature. Initialize caches the engines, responses, params and sounds.
 * GetSlotStopAction checks every reel of engine 0's view and queues actions per reel into seven
 * shared lists through InitActionsSequences. If any flying was queued, it wraps the base stop
 * actions around the sequence from GetFeatureAction; otherwise it returns the base actions
 * unchanged. The lists are cleared at the start of each call.
 */
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot122.ReferenceObjects;
using ZALVETIA.Machines.Slot.SlotCommon.Slot122;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine.Components;
using Evtero.Entities;
using System.Collections.ObjectModel;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot122
{
    internal class Slot122SlotStopComponent : SlotComponent
    {
        private const string ANTICIPATION_PATTERN = "anticipation";

        private IReadOnlyList<ReelEngine> _reelEngines;
        private MultiEngineResponseHolder _responseHolder;
        private ReadOnlyCollection<IGameConfig> _gameConfigs;
        private MultiEngineSlotParams _slotParams;
        private ReadOnlyCollection<IReelsLinesObject> _linesRenderObjects;

        private Slot122FliyngAnimationComponent _fliyngAnimationComponent;
        private Slot122ReferenceFeatureActivator _featureActivator;

        private SoundPlayerNode _wildNudgingSound;
        private SoundPlayerNode _wildTransferPreSound;
        private SoundPlayerNode _wildTransferPostSound;
        private SoundPlayerNode _wildFlySound;
        private SoundPlayerNode _expandWildSound;

        private readonly List<AbstractIntervalAction> _expand;
        private readonly List<AbstractIntervalAction> _stopExpanding;
        private readonly List<AbstractIntervalAction> _transformIcons;
        private readonly List<AbstractIntervalAction> _startFlyings;
        private readonly List<AbstractIntervalAction> _stopFlyings;
        private readonly List<AbstractIntervalAction> _iconsLanding;
        private readonly List<AbstractIntervalAction> _stopLanding;

        public Slot122SlotStopComponent(
            Slot122ReferenceFeatureActivator featureActivator,
            Slot122FliyngAnimationComponent fliyngAnimationComponent
        ) {
            _featureActivator = featureActivator;
            _fliyngAnimationComponent = fliyngAnimationComponent;
            _expand = new List<AbstractIntervalAction>();
            _stopExpanding = new List<AbstractIntervalAction>();
            _transformIcons = new List<AbstractIntervalAction>();
            _startFlyings = new List<AbstractIntervalAction>();
            _stopFlyings = new List<AbstractIntervalAction>();
            _iconsLanding = new List<AbstractIntervalAction>();
            _stopLanding = new List<AbstractIntervalAction>();
        }

        public override void Initialize()
        {
            base.Initialize();
            var env = MachineEnvironment as MultiEngineMachineEnvironment;
            _reelEngines = env.MultiReelEngines.ReelEngines;
            _responseHolder = env.MultiResponseHolder;
            // The slot's game config and lines drawn for each engine, as the spin animations take them.
            _gameConfigs = Enumerable.Repeat(MachineEnvironment.GameConfig, _reelEngines.Count).ToList().AsReadOnly();
            _slotParams = env.MultiSlotParams;
            _linesRenderObjects = Enumerable.Repeat(MachineEnvironment.LineRenderObject, _reelEngines.Count).ToList().AsReadOnly();

            InitSounds();
        }

        private void InitSounds()
        {
            // Each sound is the first child of the named sound-scene node, cast to
            // SoundPlayerNode. The field is null when that node has no children or its child is
            // another type.
            _wildNudgingSound = MachineEnvironment.SoundsScene.BfSearch<ControlNode>("anticipationSound_2").GetChildren().FirstOrDefault() as SoundPlayerNode;
            _wildTransferPreSound = MachineEnvironment.SoundsScene.BfSearch<ControlNode>("wild_transfer_pre").GetChildren().FirstOrDefault() as SoundPlayerNode;
            _wildTransferPostSound = MachineEnvironment.SoundsScene.BfSearch<ControlNode>("wild_transfer_post").GetChildren().FirstOrDefault() as SoundPlayerNode;
            _wildFlySound = MachineEnvironment.SoundsScene.BfSearch<ControlNode>("wild_transfer").GetChildren().FirstOrDefault() as SoundPlayerNode;
            _expandWildSound = MachineEnvironment.SoundsScene.BfSearch<ControlNode>("nudging_wild").GetChildren().FirstOrDefault() as SoundPlayerNode;
        }
        
        public AbstractIntervalAction GetSlotStopAction(ReadOnlyCollection<AbstractIntervalAction> baseActions, SpinResponse r)
        {
            // Only engine 0's view and its wild list are scanned here.
            var viewReelsArray = _responseHolder.SubViewReels[0];
            var wildIcons = _slotParams.Params[0].WildIcons;
            // In regular free spins this flag selects the longer delay below and the
            // landing/transform path in InitActionsSequences.
            var frm = MachineEnvironment.SlotState.IsRegularFreespins;
            _expand.Clear();
            _stopExpanding.Clear();
            _transformIcons.Clear();
            _startFlyings.Clear();
            _stopFlyings.Clear();
            _iconsLanding.Clear();
            _stopLanding.Clear();

            for(var i = 0; i < viewReelsArray.Count; i++)
            {
                var reelIndex = i;
                var viewReel = viewReelsArray[reelIndex];
                if (Slot122Helper.CheckFeatureForReel(viewReel, wildIcons))
                {
                    InitActionsSequences(viewReelsArray, reelIndex, wildIcons, frm);
                }
            }

            AbstractIntervalAction stopFlyingAction;
            if (_stopFlyings.Count > 0)
            {
                stopFlyingAction = new ParallelInterval(_stopFlyings);
            }
            else
            {
                stopFlyingAction = new EmptyIntervalAction();
            }

            // Expanding and landing actions are only ever queued together with flying actions, so
            // an empty flying list means no feature was found on any reel.
            if (_startFlyings.Count > 0)
            {
                var actions = new List<AbstractIntervalAction>();
                // The order is: send the popup message, run the first base action, wait for engine
                // 0 to stop, then run the feature in parallel with a delayed last base action, and
                // finally stop the flyings. On this path only the first and last base actions are
                // used.
                actions.Add(new FuncIntervalAction(() => MachineEnvironment.EventAggregator.SendMessage(new PopupIsOpened()), true));
                actions.Add(baseActions.First());
                actions.Add(new WaitForSlotStop(_reelEngines[0]));
                actions.Add(new ParallelInterval(
                    new SeriesAction(
                        new EmptyIntervalAction(frm ? 1283 + 117 : 800 + 133), 
                        baseActions.Last()
                        ),
                    GetFeatureAction()
                ));

                actions.Add(stopFlyingAction);

                return new SeriesAction(actions);
            }
            else
            {
                return new SeriesAction(baseActions);
            }            
        }

        /// <summary>
        /// resultIcon is the first wild from the list that appears on the reel, or 0 if none does.
        /// In free spins with a valid direction, the reel gets landing anticipation, expansion,
        /// transformation and flying. Otherwise it gets expansion and flying only when every cell
        /// already holds resultIcon. For example, for the reel [5, 2, 7, 2] with wilds [2, 25], the
        /// result is icon 2 with two of four cells matching, so nothing is queued outside free
        /// spins.
        /// </summary>
        private void InitActionsSequences(List<List<int>> viewReels, int index, List<IconDescr> wildIcons, bool isFreeSpins)
        {
           var resultIcon = GetIconId(viewReels[index], wildIcons);
           var animationId = Slot122Helper.GetAnimationDirection(viewReels[index], resultIcon);

            if (animationId != -1 && isFreeSpins)
            {
                // The lambda reads viewReels[index] when it runs, not when it is built. It starts
                // anticipation on each cell that holds the wild.
                _iconsLanding.Add(new FuncIntervalAction(() => {
                    for (int i = 0; i < viewReels[index].Count; i++)
                    {
                        if (viewReels[index][i] == resultIcon)
                        {
                            _reelEngines[0].StartAnimation(GetEntity(index, i), ANTICIPATION_PATTERN, null);
                        }
                    }
                }, true));
                _stopLanding.Add(new FuncIntervalAction(() => {
                    for (int i = 0; i < viewReels[index].Count; i++)
                    {
                        if (viewReels[index][i] == resultIcon)
                        {
                            _reelEngines[0].StopAnimation(GetEntity(index, i), ANTICIPATION_PATTERN);
                        }
                    }
                }, true));

                AddExpandingActions(index, animationId);
                _transformIcons.Add(GetTransformIconsAction(viewReels[index], index, resultIcon));
                AddFlyingActions(index);
            }
            else
            {
                // Outside the free-spins path, animationId may be −1 here and is passed on
                // unchanged.
                if (viewReels[index].Count(item => item == resultIcon) == viewReels[index].Count)
                {
                    AddExpandingActions(index, animationId);
                    AddFlyingActions(index);
                }
            }
        }

        /// <summary>
        /// Each non-empty list gets its extra waits and sounds and becomes a parallel group, and
        /// each empty list becomes an empty action. They then run in this order: landing, expand,
        /// transform, stop landing, fly, stop expanding, then a Decelerate message. The method
        /// appends to the shared lists, so calling it twice after one scan would add those extras
        /// twice.
        /// </summary>
        private SeriesAction GetFeatureAction()
        {
            AbstractIntervalAction iconsLandingAction;
            if (_iconsLanding.Count > 0)
            {
                _iconsLanding.Add(new EmptyIntervalAction(333));
                _iconsLanding.Add(new FuncIntervalAction(() => _wildNudgingSound.Play(), true));
                iconsLandingAction = new ParallelInterval(_iconsLanding);
            }
            else
            {
                iconsLandingAction = new EmptyIntervalAction();
            }

            AbstractIntervalAction stopLanding;
            if (_stopLanding.Count > 0)
            {
                _stopLanding.Add(new FuncIntervalAction(() => _wildNudgingSound.Stop(), true));
                stopLanding = new ParallelInterval(_stopLanding);
            }
            else
            {
                stopLanding = new EmptyIntervalAction();
            }

            AbstractIntervalAction expandAction;
            if (_expand.Count > 0)
            {
                _expand.Add(new EmptyIntervalAction(500));
                _expand.Add(new FuncIntervalAction(() => _expandWildSound.Play(), true));
                expandAction = new ParallelInterval(_expand);
            }
            else
            {
                expandAction = new EmptyIntervalAction();
            }

            AbstractIntervalAction transformAction;
            if (_transformIcons.Count > 0)
            {
                _transformIcons.Add(new FuncIntervalAction(() => _wildTransferPreSound.Play(), true));
                transformAction = new ParallelInterval(_transformIcons);
            }
            else
            {
                transformAction = new EmptyIntervalAction();
            }

            // The cast gives both branches of the conditional the common type
            // AbstractIntervalAction, which C# needs for the expression. Stopping the expansion
            // waits 950 first.
            var stopExpandingAction = _stopExpanding.Count > 0 ? new SequenceInterval( new EmptyIntervalAction(950), new ParallelInterval(_stopExpanding)) as AbstractIntervalAction : new EmptyIntervalAction();

            AbstractIntervalAction flyingAction;
            if (_startFlyings.Count > 0)
            {
                _startFlyings.Add(new EmptyIntervalAction(400));
                _startFlyings.Add(new FuncIntervalAction(() => _wildFlySound.Play(), true));
                // Inside the flying group the post-transfer sound starts after its own 400 wait.
                // The whole group starts after a 500 wait.
                _startFlyings.Add(new SequenceInterval(
                    new EmptyIntervalAction(400),
                    new FuncIntervalAction(() => _wildTransferPostSound.Play(), true)));
                flyingAction = new SequenceInterval(new EmptyIntervalAction(500), new ParallelInterval(_startFlyings));
            }
            else
            {
                flyingAction = new EmptyIntervalAction();
            }

            return new SeriesAction(
                iconsLandingAction,
                expandAction,
                transformAction,
                stopLanding,
                flyingAction,
                stopExpandingAction,
                new FuncIntervalAction(() => MachineEnvironment.EventAggregator.SendMessage<Decelerate>(), true)
             );
        }

        /// <summary>
        /// Start and stop are queued into separate lists so GetFeatureAction can place them at
        /// different points in the series.
        /// </summary>
        private void AddExpandingActions(int reelId, int animationId)
        {
            _expand.Add(new FuncIntervalAction(() => {
                _featureActivator.StartFeatureAnimation(reelId, animationId);
            }, true));
            _stopExpanding.Add(new FuncIntervalAction(() => {
                _featureActivator.StopFeatureAnimation(reelId, animationId);
            }, true));
        }

        private void AddFlyingActions(int reelId)
        {
            _startFlyings.Add(new FuncIntervalAction(() => {
                // The flight runs from this reel on engine 0 to the same reel number on engine 1.
                _fliyngAnimationComponent.StartAnimation(reelId, reelId);
            }, true));
            _stopFlyings.Add(new FuncIntervalAction(() => {
                _fliyngAnimationComponent.StopAnimation(reelId, reelId);
            }, true));
        }

        /// <summary>
        /// Wilds are tried in list order, so a reel holding both 25 and 2 yields 2 when the list is
        /// [2, 25]. The returned id equals the wild's IconIndex.
        /// </summary>
        private int GetIconId(List<int> reel, List<IconDescr> wildIcons)
        {
            int id = 0;
            foreach(var wild in wildIcons)
            {
                var gotIndex = reel.IndexOf(wild.IconIndex);
                if (gotIndex != -1)
                {
                    id = reel[gotIndex];
                    break;
                }
            }
            return id;
        }

        /// <summary>
        /// The drawable component index and the line count are read when the action is built. When
        /// it runs, every line whose icon differs from resultIcon is redrawn as resultIcon, so the
        /// whole reel shows the wild. The reel list must have at least linesCount entries.
        /// </summary>
        private AbstractIntervalAction GetTransformIconsAction(List<int> reel, int reelId, int resultIcon)
        {
            var drawableIndex = _reelEngines[0].EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            var linesCount = _reelEngines[0].ReelConfig.LineCount;

            return new FuncIntervalAction(() => {
                for (int i = 0; i < linesCount; i++)
                {
                    var lineId = i;
                    if (reel[lineId] != resultIcon)
                    {
                        GetEntity(reelId, lineId).Set<int>(drawableIndex, resultIcon);
                    }
                }
            }, true);
        }

        /// <summary>
        /// Every entity comes from engine 0's force-stopped reels.
        /// </summary>
        private Entity GetEntity(int reel, int line)
        {
            return _reelEngines[0].GetForceStopedEntity(reel, line);
        }
    }
}
