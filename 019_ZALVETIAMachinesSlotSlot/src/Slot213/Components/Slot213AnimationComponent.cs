/*
 * Plays the rock-overlay, red-tornado and multiplier animations across a spin, using state shared
 * between game-state, reel and runner callbacks. When a request is made with its responses, the
 * sticky rock positions are refreshed and a task that builds the rocks overlay model is started
 * and stored in _landingIconsCreateTask. Both the first reel stop and Run await that same task:
 * the reel stop hides scatter and red tornado icons and plays the rock landing, while Run builds
 * and launches the win-phase actions and records which rock positions to delete. The next
 * request's Entering hook blows up and deletes those positions, and a new InitGame rebuilds the
 * overlay from the restored response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot213;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot125;
using ZALVETIA.Machines.Slot.Slot.Slot199.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot199.Models;
using ZALVETIA.Machines.Slot.Slot.Slot213.AnimationProviders;
using ZALVETIA.Machines.Slot.Slot.Slot213.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot213.Events;
using ZALVETIA.Machines.Slot.Slot.Slot213.Models;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;
using Slots.Common.Utils.Machines;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Events.Filters;
using Evtero.Ext;
using Evtero.Scene;
using Evtero.Scene.V2;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Components
{
    internal class Slot213AnimationComponent: SlotComponent, IRunnerComponent
    {
        /// <summary>
        /// Durations handed to EmptyIntervalAction in the jackpot flow; both delays run in sequence
        /// before the jackpot icons update, so that step waits 500 + 2200 = 2700 units.
        /// </summary>
        private const int JackpotStartAnimDelayDuration = 500;
        private const int JackpotRocksDestroyAnimDelayDuration = 2200;
        private readonly Slot213OverlayIconsAnimationController _iconsAnimationController;
        private readonly ILandingPositionsProvider _landingPositionsProvider;
        private readonly Slot213Config _slotConfig;
        private readonly Slot213StickyIconsProvider _stickyIconsProvider;
        private readonly Slot213TornadoActionProvider _tornadoActionProvider;

        private List<AbstractNode> _multiplierAnimationList;
        private IList<int> _positionsToDelete;
        private readonly Random _random = new Random();
        private IList<int> _iconsToHide;
        private IOverlayIconsController _iconsController;
        private ActionLauncher _actionLauncher;
        private IReelsConfig _reelsConfig;
        private List<int> _noWinIndexes = new List<int>();
        private AbstractNode _holder;
        private ControlNode _jackpotAnimComponent;
        private ControlNode _redSpellsObject;
        private ControlNode _blueSpellsObject;
        private ControlNode _redSpellAnimTopObject;
        private ControlNode _multiplierAnimation;
        /// <summary>
        /// Starts as an already finished task holding an empty model, so awaiting it before the
        /// first request completes at once.
        /// </summary>
        private Task<RocksOverlayAnimationIcons> _landingIconsCreateTask = Task.FromResult(new RocksOverlayAnimationIcons());
        private ReelEngine _reelEngine;
        private Slot125ActionActivatorProvider _actionActivatorProvider;
        private ISoundPlayerWrapper _tornadoSound;
        private int _startAnimationCounter;
        private int _hideAnimationCounter;
        /// <summary>
        /// Index in the shuffled _multiplierAnimationList of the node showing the won multiplier;
        /// the "win" filter uses it.
        /// </summary>
        private int _winIndex;

        public Slot213AnimationComponent(Slot213OverlayIconsAnimationController iconsAnimationController,
                                         ILandingPositionsProvider landingPositionsProvider,
                                         Slot213StickyIconsProvider stickyIconsProvider,
                                         Slot213TornadoActionProvider tornadoActionProvider,
                                         Slot213Config slotConfig)
        {
            _iconsAnimationController = iconsAnimationController;
            _landingPositionsProvider = landingPositionsProvider;
            _tornadoActionProvider = tornadoActionProvider;
            _slotConfig = slotConfig;
            _stickyIconsProvider = stickyIconsProvider;
        }

        public override void Initialize()
        {
            base.Initialize();

            // The cast throws if the environment is not a MultiEngineMachineEnvironment, so this
            // component only works on that environment type.
            var environment = (MultiEngineMachineEnvironment) MachineEnvironment;
            var iconsBuilder = new IconsBuilder(MachineEnvironment.ResourceFactory, MachineEnvironment.SlotParams.SceneVersion);
            _reelEngine = environment.ReelEngine;
            _reelsConfig = _reelEngine.ReelConfig;
            _iconsController = new Slot213OverlayIconsController(iconsBuilder, _landingPositionsProvider, _slotConfig);
            _actionLauncher = new ActionLauncher(environment.Game.FramePulse, MachineEnvironment.CancellationTokenSource);
            // Scene nodes are looked up by id once here; the rest of the class uses these fields
            // and assumes the lookups succeeded.
            _holder = environment.SlotScene.FindById<AbstractNode>("icons_additional_regular_holder");
            _jackpotAnimComponent = environment.SlotScene.FindById<ControlNode>("jackpot_anim");
            _redSpellsObject = environment.SlotScene.FindById<ControlNode>("red_spells");
            _blueSpellsObject = environment.SlotScene.FindById<ControlNode>("blue_spells");
            _redSpellAnimTopObject = environment.SlotScene.FindById<ControlNode>("red_spell_anim");
            _actionActivatorProvider = new Slot125ActionActivatorProvider(environment.Game.FramePulse);

            // Sounds are handed to the animation controller and the tornado provider here, so they
            // are set before any action built later in the spin can use them.
            _iconsAnimationController.StoneLandingSound = ((AbstractNode)MachineEnvironment.SoundsScene.FindById<AbstractNode>("icon_13_landing"))
                .GetSound();
            _iconsAnimationController.StoneSound = ((AbstractNode)MachineEnvironment.SoundsScene.FindById<AbstractNode>("icon_crack_sound")).GetSound();
            _tornadoSound = MachineEnvironment.SoundsScene.FindById<AbstractNode>("icon_16_sound").GetSound().ToSoundWrapper();

            _tornadoActionProvider.TornadoLightningSound = ((AbstractNode)MachineEnvironment.SoundsScene.FindById<AbstractNode>("from_tornado_to_sky_sound"))
                .GetSound();
            _tornadoActionProvider.RocksLightningSound = ((AbstractNode)MachineEnvironment.SoundsScene.FindById<AbstractNode>("red_strike_sound")).GetSound();
            // The multiplier nodes gathered here must match the multiplier feature items in count,
            // or GetMultiplierAction shows nothing.
            _multiplierAnimationList = _blueSpellsObject.FindAllByPattern("multiplier_{0}");
            _multiplierAnimation = ((AbstractNode) _blueSpellsObject).FindById<ControlNode>("multiplier_win_event");
            // Each "show" or "hide" event reaching this node advances its own counter, so repeated
            // events walk through the nodes one by one; "win" goes only to the node at _winIndex.
            _multiplierAnimation.EventFilters.Add(new EventFilterByEventName("show", ShowMultiplierAnimation));
            _multiplierAnimation.EventFilters.Add(new EventFilterByEventName("hide", HideMultiplierAnimation));
            _multiplierAnimation.EventFilters.Add(new EventFilterByEventName("win", () => _multiplierAnimationList[_winIndex].PostStateMachineEvent("win")));
        }

       

        public override void Subscribe()
        {
            base.Subscribe();

            GameStateMachine.InitGame.ParamedEntered += InitGameOnParamedEntered;
            GameStateMachine.MakeRequest.ParamedEntered += OnMaketRequestEntered;
            GameStateMachine.MakeRequest.Entering += OnMakeRequestOnEntering;
            ((GameEnvironment)MachineEnvironment).ReelEngine.ReelStoped += OnReelStopped;
        }

        /// <summary>
        /// GameStateMachine is checked for null before detaching its handlers, but the reel engine
        /// handler is always detached.
        /// </summary>
        public override void Unsubscribe()
        {
            base.Unsubscribe();

            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntered -= InitGameOnParamedEntered;
                GameStateMachine.MakeRequest.ParamedEntered -= OnMaketRequestEntered;
                GameStateMachine.MakeRequest.Entering -= OnMakeRequestOnEntering;
            }

            ((GameEnvironment)MachineEnvironment).ReelEngine.ReelStoped -= OnReelStopped;
        }

        /// <summary>
        /// Removes the overlay items from the holder and resets the sticky state before the base
        /// dispose, so no rock overlay outlives the component.
        /// </summary>
        public override void Dispose()
        {
            _actionLauncher?.Dispose();
            _iconsController?.DeleteAllItems(_holder);
            _stickyIconsProvider.Reset();

            base.Dispose();
        }

        /// <summary>
        /// The awaiter reference is held until every action has run, and Release comes before the
        /// win and popup-closed messages are sent.
        /// </summary>
        public async void Run(Awaiter<bool> awaiter)
        {
            awaiter.AddRef();
            var animationModel = await _landingIconsCreateTask;
            var prevSpinHasFreeSpin = PreviousResponse.FreeSpins.Count > 0;
            // True when overlay icons fill every cell of the grid, for example 5 reels by 3 lines
            // giving 15 positions; that case plays the jackpot flow in place of the normal icon
            // update.
            var iconsReplaced = _iconsController.PositionsCount == _reelsConfig.ReelCount * _reelsConfig.LineCount;
            // The blow-up applies only after a spin that had free spins and only when the current
            // result still holds a rock icon.
            var showBlowUp = prevSpinHasFreeSpin && CurrentResponse.FindIcons(_slotConfig.Regular.RockIcon)
                                                                   .Count > 0;
            var redTornados = CurrentResponse.FindIcons(_slotConfig.Regular.RedTornadoIcon);
            var isRedSpellFeatureActive = redTornados.Count > 0;

            var updateIconsAction = _iconsAnimationController.GetUpdateIconsAction(animationModel.UpdatedRockIcons);
            var animationActions = new List<AbstractIntervalAction> {iconsReplaced ? GetJackpotFlowAction() : updateIconsAction};

            // Because && binds tighter than ||, this runs whenever a red tornado is present, or
            // when the jackpot flow is not playing and showBlowUp holds.
            if (isRedSpellFeatureActive || !iconsReplaced && showBlowUp)
            {
                MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>();
                var stickyIconsPositions = _stickyIconsProvider.GetIconsPositionsStates();
                var tornadoIconCoordinates = redTornados.FirstOrDefault();
                // With no red tornado, the lightning starts from position (0, 0, 0), and that
                // position is not added to the sticky positions.
                var tornadoEmitIconPositionState = tornadoIconCoordinates != null
                                                       ? new PositionState(tornadoIconCoordinates.Reel, tornadoIconCoordinates.DrawableIndex,
                                                                           tornadoIconCoordinates.Line)
                                                       : new PositionState(0, 0, 0);

                var tornadoAction =
                    _tornadoActionProvider.GetTornadoLightningAction(_redSpellsObject, tornadoEmitIconPositionState);
                if (tornadoIconCoordinates != null)
                {
                    stickyIconsPositions.Add(tornadoEmitIconPositionState);
                }

                var rocksAction = _tornadoActionProvider.GetRocksLightningAction(stickyIconsPositions, _redSpellsObject);
                var deleteAction = new FuncIntervalAction(DeleteAllItemsAndTornado, true);

                // The top "show" animation is skipped after a spin that had free spins.
                var topAnim = prevSpinHasFreeSpin ? new EmptyIntervalAction() : _redSpellAnimTopObject.PostStateMachineEventAndWait("show");

                var startAnim = tornadoIconCoordinates != null ? GetStartIconAnimation(tornadoIconCoordinates): new EmptyIntervalAction();
                // The top animation and the tornado icon's own animation run together, then the
                // tornado lightning, the lightning over the rocks, and finally the overlay removal
                // and icon swap.
                var parralel = new ParallelInterval(topAnim, startAnim);
                animationActions.Add(new SequenceInterval(parralel, tornadoAction, rocksAction, deleteAction));
            }


            var persesitingLastResponse = CurrentResponse.GetMultiplierFeature().ToList();
            // Takes the value of the first item marked Won, not the largest value; it is 0 when no
            // item is won.
            var maxMultiplier = persesitingLastResponse.FirstOrDefault(i => i.Won)?.MultiplierValue ?? 0;
            
            animationActions.Add(new SequenceInterval(maxMultiplier > 0 ? GetMultiplierAction(persesitingLastResponse) : new EmptyIntervalAction()));
            await _actionLauncher.StartActionsAsync(animationActions);

            // After a red spell the rocks have already been swapped away, so nothing is left to
            // delete on the next request.
            _positionsToDelete = isRedSpellFeatureActive? new List<int>(): animationModel.RockPositionsToDelete;

            awaiter.Release();

            // Resetting after the run makes the next multiplier round start showing and hiding
            // from the first node.
            _startAnimationCounter = 0;
            _hideAnimationCounter = 0;
            
            MachineEnvironment.EventAggregator.SendMessage(new Slot213WinEvent(CurrentResponse.WinAmount, CurrentResponse.FreeSpinsAmount));
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsClosed>();
        }

        /// <summary>
        /// Starts the "anim" state on the reel entity at the tornado's reel and line, then plays
        /// the tornado sound.
        /// </summary>
        private AbstractIntervalAction GetStartIconAnimation(IconIndex icon)
        {
            return new SequenceInterval(
                new FuncIntervalAction(() =>
                {
                    var stand = _reelEngine.GetForceStopedEntity(icon.Reel, icon.Line);
                    _reelEngine.StartAnimation(stand, "anim");
                }, true),
                new FuncIntervalAction(() => _tornadoSound.Play(), true));
        }


        /// <summary>
        /// Only the stop of reel 0 is handled, so landing starts once per spin and not for every
        /// reel.
        /// </summary>
        private async void OnReelStopped(int reel)
        {
            if (reel != 0)
            {
                return;
            }
            var model = await _landingIconsCreateTask;
            _iconsToHide = GetIconsToHide();
            _iconsController.HideIcons(_iconsToHide);
            var landingIconsAction = _iconsAnimationController.GetLandingIconsAction(model.LandingRockIcons);
            _actionActivatorProvider.StartAction(landingIconsAction, null);
        }

        private IList<int> GetIconsToHide()
        {
            return CurrentResponse.FindIcons(_slotConfig.Regular.ScatterIconId, _slotConfig.Regular.RedTornadoIcon)
                                  .Select(icon => _slotConfig.ReelsCount * icon.Line + icon.Reel)
                                  .ToList();
        }

        private AbstractIntervalAction GetMultiplierAction(List<MultiplierMessageItem> multiplerList)
        {
            // Values and nodes are paired by index, so unequal counts would leave nodes without
            // values; an empty action is returned instead.
            if (multiplerList.Count != _multiplierAnimationList.Count)
            {
                return new EmptyIntervalAction();
            }
            // Both the values and the nodes are shuffled on their own, so a value's position and
            // which node shows it vary from spin to spin.
            var mixedMultiplierList = multiplerList.OrderBy(i => _random.Next()).ToList();
            
            ShuffleMultiplierAnimationList();

            _noWinIndexes.Clear();
            // Records the index of every non-winning item for the hide sequence; if several items
            // are Won, _winIndex ends as the last one's index.
            foreach (var item in mixedMultiplierList)
            {
                if (!item.Won)
                {
                    _noWinIndexes.Add(mixedMultiplierList.IndexOf(item));
                    continue;
                }
                _winIndex = mixedMultiplierList.IndexOf(item);
            }
            // Writes "x" followed by the value onto each node, for example value 3 shows "x3", so
            // the node at _winIndex shows the won value.
            _multiplierAnimationList.ForEach((anim, i) =>
            {
                anim.FindById<AbstractTextRendererNode>("txt_multiplier").TextRenderer.Text = "x" + mixedMultiplierList[i].MultiplierValue;
            });

            // Waits on the "win" event posted to the multiplier event node; the show, hide and win
            // filters set up in Initialize handle events with those names on this node.
            return _multiplierAnimation.PostStateMachineEventAndWait("win");
        }

        private void ShowMultiplierAnimation()
        {
            // Show events beyond the number of multiplier nodes are ignored.
            if (_startAnimationCounter < 0  || _startAnimationCounter >= _multiplierAnimationList.Count)
            {
                return;
            }
            _multiplierAnimationList[_startAnimationCounter].PostStateMachineEvent("show");
            _startAnimationCounter++;
        }

        private void HideMultiplierAnimation()
        {
            // Hides only the non-winning nodes, in the order recorded by GetMultiplierAction;
            // extra hide events are ignored.
            if (_hideAnimationCounter < 0  || _hideAnimationCounter >= _noWinIndexes.Count)
            {
                return;
            }
            _multiplierAnimationList[_noWinIndexes[_hideAnimationCounter]].PostStateMachineEvent("hide");
            _hideAnimationCounter++;
        }

        private void ShuffleMultiplierAnimationList()
        {
            _multiplierAnimationList = _multiplierAnimationList.OrderBy(i => _random.Next())
                                                               .ToList();
        }

        private async void OnMakeRequestOnEntering()
        {
            // Runs only when the previous result left rock positions to delete.
            if (_positionsToDelete == null || !_positionsToDelete.Any())
            {
                return;
            }
            ClearReelsFromRocks();
            // Icon vectors are read before the models are deleted, because RocksDeletedEvent
            // reports positions that no longer exist afterwards.
            var iconsPositions = _iconsController.GetIconsVectorByPositions(_positionsToDelete);
            var rocksOverlayModel = await _landingIconsCreateTask;
            // The blow animation plays only if the model lists icons to blow; the positions are
            // deleted either way.
            if (rocksOverlayModel.IconsToBlow != null)
            {
                var blowIconsAction = _iconsAnimationController.GetIconsToBlow(rocksOverlayModel.IconsToBlow);
                await _actionLauncher.StartActionsAsync(new List<AbstractIntervalAction> {blowIconsAction});
            }
            _iconsController.DeleteModelsByPositions(_holder, _positionsToDelete);
            _iconsController.DeleteModelsByPositions(_holder, _positionsToDelete);
            
            MachineEnvironment.EventAggregator.SendMessage(new RocksDeletedEvent(iconsPositions));
        }

        private AbstractIntervalAction GetJackpotFlowAction()
        {
            // Switches every overlay model to the jackpot rock icon before the update action is
            // built from those models.
            _iconsController.SetOverlayIconsModelState(_slotConfig.Regular.RockIconJackpot);
            var models = _iconsController.GetOverlayIconsModels();
            var updateIconsAction = _iconsAnimationController.GetUpdateIconsAction(models);
            var jackpotAnimAction = _jackpotAnimComponent.PostStateMachineEventAndWait("anim");
            var deleteIconsAction = new FuncIntervalAction(() => _iconsController.DeleteAllItems(_holder), true);
            // Swaps rocks out of the reels after the first delay, while the overlay icons wait
            // through both delays before they update and are removed.
            var clearReelsAction = new SequenceInterval(new EmptyIntervalAction(JackpotStartAnimDelayDuration),
                                                        new FuncIntervalAction(ClearReelsFromRocks, true));

            var startAnimDelay = new EmptyIntervalAction(JackpotStartAnimDelayDuration);
            var destroyIconsDelay = new EmptyIntervalAction(JackpotRocksDestroyAnimDelayDuration);
            var iconsActions = new SequenceInterval(startAnimDelay, destroyIconsDelay, updateIconsAction, deleteIconsAction);
            // Jackpot animation, icon sequence and reel clearing run in parallel, so this action
            // ends when the longest of the three ends.
            return new ParallelInterval(jackpotAnimAction, iconsActions, clearReelsAction);
        }

        /// <summary>
        /// On game init the overlay is rebuilt from the restored response and awaited directly, and
        /// the delete positions are stored before the recovery animation starts.
        /// </summary>
        private async void InitGameOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            _stickyIconsProvider.Update(current);
            var rocksOverlayModel = await _iconsController.GetRocksOverlayAnimationModel(_stickyIconsProvider.StickyPositionStates,
                                                                                         _reelsConfig, _holder,
                                                                                         MachineEnvironment.CancellationTokenSource.Token);
            var blowLandedIconsAction = _iconsAnimationController.GetRecoveryIconsAction(rocksOverlayModel.LandingRockIcons);
            _positionsToDelete = rocksOverlayModel.RockPositionsToDelete;
            await _actionLauncher.StartActionAsync(blowLandedIconsAction);
        }

        private void ClearReelsFromRocks()
        {
            // Replaces rock icons on the reels with the configured low icons.
            MachineEnvironment.EventAggregator.SendMessage(new SwapIconsEvent(new List<int> {_slotConfig.Regular.RockIcon}, _slotConfig.Regular.LowIcons));
        }

        private void DeleteAllItemsAndTornado()
        {
            _iconsController.DeleteAllItems(_holder);
            // Every tornado, rock, transparent and scatter-wild icon on the reels becomes a wild
            // after the red spell.
            var fromIconsId = new List<int> {_slotConfig.Regular.RedTornadoIcon, _slotConfig.Regular.RockIcon, _slotConfig.Regular.TransparentIcon, _slotConfig.Regular.ScatterWildIcon};
            var toIconsId = new List<int> {_slotConfig.Regular.WildIcon};
            MachineEnvironment.EventAggregator.SendMessage(new SwapIconsEvent(fromIconsId, toIconsId));
        }

        private void OnMaketRequestEntered(SpinResponse current, SpinResponse previous)
        {
            // Both responses are needed to compare bag sizes; with either one missing, the sticky
            // state and the overlay task are left as they are.
            if (current == null || previous == null)
            {
                return;
            }
            var currentBagSize = current.GetCountFeature().count;
            var prevBagSize = previous.GetCountFeature().count;

            // The bag size update is sent only when the count changed between the two responses.
            if (currentBagSize != prevBagSize)
            {
                MachineEnvironment.EventAggregator.SendMessage(new UpdateBagSizeEvent(currentBagSize));
            }
            // Shows again the icons hidden at the previous reel stop before the new result
            // replaces them.
            _iconsController.HideIcons(_iconsToHide, false);
            _stickyIconsProvider.Update(CurrentResponse);
            _iconsController.DeleteRemovedIcons(_holder, _stickyIconsProvider.StickyPositionStates);
            // The task is stored without being awaited, so building the overlay runs alongside the
            // spin and the reel stop and Run await its result.
            _landingIconsCreateTask = _iconsController.GetRocksOverlayAnimationModel(_stickyIconsProvider.StickyPositionStates, _reelsConfig, _holder,
                                                                                     MachineEnvironment.CancellationTokenSource.Token);
        }
    }
}
