/*
 * Drives the scene's two pot nodes through checkpoint states taken from the server's progression
 * data, and sequences their animations with the lion animations. InitializeStates restores each
 * pot's value at game start and posts idle states. On a spin, GetHitActionAsync first calls
 * UpdateProgression to fill both pots' next and current values. It then plays, in parallel, slap
 * animations for pots that did not advance and transition animations for those that did. Pot
 * values are checkpoint numbers; each becomes an animation index by its position in the configured
 * threshold list, and that index is formatted into state-machine event names. ResetStates zeroes
 * the pots named by the current re-spin mode.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features.Pots;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Actions;
using Core;
using Core.BaseGame;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model.Progress;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot367.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Lions;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Scene;

public class Slot414PotsController : ISlot414PotController
{
        private const string RightPotId = "pot_right";
        private const string LeftPotId = "pot_left";
        /// <summary>
        /// State names are built from animation indexes: a slap and an idle take one index, and a
        /// transition takes the index it leaves and the one it enters. So index 2 gives pot_2_slap,
        /// pot_2 and pot_2_3.
        /// </summary>
        private const string PotHit = "pot_{0}_slap";
        private const string PotIdle = "pot_{0}";
        private const string PotTransition = "pot_{0}_{1}";
        private const int DelayAction = 700;
        private const int DelayTransitionAction = 1000;
        private const int DelayHit = 1000;
        private const int IndexOffset = 1;
        /// <summary>
        /// Marks a pot whose checkpoints trigger re-spins; a next value equal to this is never
        /// copied into the current value, and re-spin recovery sets the current value to it.
        /// </summary>
        private const int MaxStateValue = 100;
        /// <summary>
        /// An animation index equal to this means the pot has no further step, so GetHitAction
        /// plays no slap for it.
        /// </summary>
        private const int IndexMaxValue = 6;
        /// <summary>
        /// Lazy, so the scene is searched by id only on first use rather than in the constructor,
        /// and each pot's node is looked up once.
        /// </summary>
        private readonly Lazy<ControlNode> _leftPot;
        private readonly Lazy<ControlNode> _rightPot;
        private readonly IFramePulse _framePulse;
        private readonly IResponseProvider<Slot367MaasSpinModel> _maasResponseProvider;
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        private readonly IResponseProvider<Slot367MaasStartGameModel> _startGameResponseProvider;
        /// <summary>
        /// Keyed by each processor's IsFreeSpins flag; ToDictionary throws on a duplicate flag, and
        /// the indexer throws if no processor has the flag asked for.
        /// </summary>
        private readonly Dictionary<bool, ISlot414LionsProcessor> _lionsProcessors;
        private readonly Slot367ProgressionConfig _progressionConfig;
        private readonly ICondition _isRsStart;
        private readonly IResponseCondition<SpinResponse> _isReSpinsRecovery;
        private readonly ICondition _isReSpinUpgrade;
        private readonly IResponseCondition<SpinResponse> _reSpinCondition;
        private readonly ISlot367StickyIconProvider _stickyIconProvider;
        private readonly Slot367IconsConfig _iconsConfig;
        /// <summary>
        /// Current values are checkpoint numbers, not indexes; GetLeftIndex and GetRightIndex find
        /// their position in the threshold lists. Next values hold the checkpoint reached on this
        /// spin, or 0 when none was reached.
        /// </summary>
        private int _leftPotCurrentState;
        private int _leftPotNextState;
        private int _rightPotCurrentState;
        private int _rightPotNextState;
        /// <summary>
        /// Maps each lion re-spin mode to the pots it resets; a mode not in the map resets nothing.
        /// </summary>
        private Dictionary<Slot367RespinMode, Action> _resetStates;
        private readonly IResponseCondition<SpinResponse> _isFreeSpinsCondition;

        /// <summary>
        /// Null before any spin response with progress arrives; UpdatePotCurrentState uses this to
        /// choose between spin data and start-game data.
        /// </summary>
        private MaasProgressUpdateModel CurrentProgress =>
            _maasResponseProvider.Current?.ProgressUpdate;

        public Slot414PotsController(
            ISlotSceneProvider slotScene,
            IFramePulse framePulse,
            IResponseProvider<Slot367MaasSpinModel> maasResponseProvider,
            Slot367ProgressionConfig progressionConfig,
            IResponseProvider<Slot367MaasStartGameModel> startGameResponseProvider,
            IList<ISlot414LionsProcessor> lionsProcessors,
            IConditionProvider conditionProvider,
            IResponseProvider<SpinResponse> spinResponseProvider,
            ISlot367StickyIconProvider stickyIconProvider,
            Slot367IconsConfig iconsConfig
        )
        {
            _framePulse = framePulse;
            _maasResponseProvider = maasResponseProvider;
            _progressionConfig = progressionConfig;
            _startGameResponseProvider = startGameResponseProvider;
            _lionsProcessors = lionsProcessors.ToDictionary(x => x.IsFreeSpins);
            _spinResponseProvider = spinResponseProvider;
            _stickyIconProvider = stickyIconProvider;
            _iconsConfig = iconsConfig;
            _reSpinCondition = conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsReSpins");
            _rightPot = new Lazy<ControlNode>(() => slotScene.SlotScene.FindById<ControlNode>(RightPotId));
            _leftPot = new Lazy<ControlNode>(() => slotScene.SlotScene.FindById<ControlNode>(LeftPotId));
            _isRsStart = conditionProvider.GetCondition<ICondition>("IsReSpinsStart");
            _isReSpinsRecovery = conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsReSpinsRecovery");
            _isReSpinUpgrade = conditionProvider.GetCondition<ICondition>(Slot367ConditionConstants.IsRespinUpgrade);
            _isFreeSpinsCondition = conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsFreeSpinsMode");
            InitializeResetStates();
        }

        public void InitializeStates()
        {
            // Without saved progress in the start-game response, the pots keep their values and no
            // idle state is posted.
            if (_startGameResponseProvider.Current?.ProgressState is null)
            {
                return;
            }

            UpdatePotCurrentState(_progressionConfig.LeftBowlKey, ref _leftPotCurrentState);
            UpdatePotCurrentState(_progressionConfig.RightBowlKey, ref _rightPotCurrentState);
            IdleState();
        }

        public void ResetStates()
        {
            var respinMode = _maasResponseProvider.Current.RespinMode;
            // For BothLions both pots return to 0 and post default; for any mode outside the map,
            // only the idle states are posted again.
            if (_resetStates.ContainsKey(respinMode))
            {
                _resetStates[respinMode]();
            }

            // Posts pot_{index} from the values just reset, so a reset pot shows the index that
            // checkpoint 0 has in its threshold list.
            IdleState();
        }

        public Task GetHitActionAsync(CancellationToken token)
        {
            // With no new cash icons nothing is recalculated, so the progress values stay as they
            // were.
            if (!AnyWildsOnReels())
            {
                return Task.CompletedTask;
            }

            // Must run before the two builders below, which read the next and current values it
            // sets; the transition builder also reads the current values before advancing them.
            UpdateProgression();
            // Slaps and transitions for both pots are played in parallel, and the token cancels
            // the whole group.
            return _framePulse.StartActionSafeAsync(
                new ParallelInterval(
                    GetHitActions(),
                    GetPotsTransitions()
                ),
                token
            );
        }

        private void InitializeResetStates()
        {
            _resetStates = new Dictionary<Slot367RespinMode, Action>
            {
                { Slot367RespinMode.BothLions, ResetBoth },
                { Slot367RespinMode.LeftLion, ResetLeft },
                { Slot367RespinMode.RightLion, ResetRight }
            };
        }

        private void ResetBoth()
        {
            ResetLeft();
            ResetRight();
        }

        private void ResetLeft()
        {
            // Sets the value only; the pot's index is derived from it when IdleState posts the
            // next idle event.
            _leftPotCurrentState = 0;
            _leftPot.Value.PostStateMachineEvent("default");
        }

        private void ResetRight()
        {
            _rightPotCurrentState = 0;
            _rightPot.Value.PostStateMachineEvent("default");
        }

        private void IdleState()
        {
            // Both idle events come from the current values at the moment of the call, so callers
            // set those values first.
            var right = GetRightIndex();
            var left = GetLeftIndex();
            _rightPot.Value.PostStateMachineEvent(string.Format(PotIdle, right));
            _leftPot.Value.PostStateMachineEvent(string.Format(PotIdle, left));
        }

        /// <summary>
        /// Sets one pot's value at game start, and the first matching source wins. A re-spin
        /// recovery whose start-game mode names this pot or both lions gives MaxStateValue.
        /// Otherwise, existing spin progress runs UpdateProgression, which writes both pots' fields
        /// directly. Failing that, the highest passed checkpoint saved for this bowl is used, and 0
        /// if nothing is saved.
        /// </summary>
        private void UpdatePotCurrentState(string bowlKey, ref int potCurrentState)
        {
            var isReSpinsRecovery = false;

            if (_isReSpinsRecovery.IsSatisfied(_spinResponseProvider.Current, _spinResponseProvider.Previous))
            {
                // Maps the bowl key to its lion's mode; any key other than LeftBowlKey counts as
                // the right lion.
                var reSpins = bowlKey == _progressionConfig.LeftBowlKey ? Slot367RespinMode.LeftLion : Slot367RespinMode.RightLion;
                var startGameRespin = _startGameResponseProvider.Current.RespinMode;
                isReSpinsRecovery = startGameRespin == reSpins || startGameRespin == Slot367RespinMode.BothLions;
            }

            if (isReSpinsRecovery)
            {
                potCurrentState = MaxStateValue;
                return;
            }

            if (CurrentProgress is not null)
            {
                UpdateProgression();
                return;
            }

            if (_startGameResponseProvider.Current.ProgressState.TryGet(bowlKey, out var potItemState))
            {
                // Saved checkpoints may come in any order, so the highest passed one is taken; a
                // null or empty list means value 0. For example, passed [10, 25] gives 25.
                potCurrentState = potItemState.PassedCheckPoints.IsNullOrEmpty()
                    ? 0
                    : Convert.ToInt16(potItemState.PassedCheckPoints.Max());
                return;
            }

            potCurrentState = 0;
        }

        /// <summary>
        /// Builds a slap only for a pot that will not move. A pot with a next value, or whose lion
        /// is the single re-spin mode while re-spins run, gets an empty action. For example, left
        /// next 25 and right next 0 outside re-spins give an empty left action and a right slap.
        /// </summary>
        private AbstractIntervalAction GetHitActions()
        {
            var respinMode = Slot367RespinMode.None;
            var isReSpin = _reSpinCondition.IsSatisfied(
                _spinResponseProvider.Current,
                _spinResponseProvider.Previous
            );

            // Without a spin response the mode stays None, so only the next values decide.
            if (_maasResponseProvider.Current != null)
            {
                respinMode = _maasResponseProvider.Current.RespinMode;
            }

            return new ParallelInterval(
                _leftPotNextState > 0 || (isReSpin && respinMode == Slot367RespinMode.LeftLion)
                    ? new EmptyIntervalAction(0)
                    : GetHitAction(_progressionConfig.LeftBowlKey),
                _rightPotNextState > 0
                || (isReSpin && respinMode == Slot367RespinMode.RightLion)
                    ? new EmptyIntervalAction(0)
                    : GetHitAction(_progressionConfig.RightBowlKey)
            );
        }

        /// <summary>
        /// Takes the pot's index from its current value. At IndexMaxValue there is no slap;
        /// otherwise the pot waits 700 ms, slaps, and returns to its idle at the same index.
        /// </summary>
        private AbstractIntervalAction GetHitAction(string key)
        {
            var potValue = 0;
            ControlNode pot = null;
            if (key == _progressionConfig.LeftBowlKey)
            {
                potValue = GetLeftIndex();
                pot = _leftPot.Value;
            }

            if (key == _progressionConfig.RightBowlKey)
            {
                potValue = GetRightIndex();
                pot = _rightPot.Value;
            }

            if (potValue == IndexMaxValue)
            {
                return new EmptyIntervalAction(0);
            }
            return new SeriesAction(
                new DelayAction(700),
                GetHitAction(pot, string.Format(PotHit, potValue), string.Format(PotIdle, potValue))
            );
        }

        /// <summary>
        /// The index is the value's position in the list, so thresholds [0, 10, 25] map value 25 to
        /// index 2; IndexOf gives -1 for a value that is not listed.
        /// </summary>
        private int GetRightIndex()
        {
            return _progressionConfig.RightThreshold.IndexOf(_rightPotCurrentState);
        }

        private int GetLeftIndex()
        {
            return _progressionConfig.LeftThreshold.IndexOf(_leftPotCurrentState);
        }

        /// <summary>
        /// Builds the transition of each pot whose next value is set, then advances the current
        /// values; a re-spin upgrade returns the upgrade sequence instead.
        /// </summary>
        private AbstractIntervalAction GetPotsTransitions()
        {
            // Repeats the check made by GetHitActionAsync, so this builder also returns nothing
            // when no cash icons landed.
            if (!AnyWildsOnReels())
            {
                return new EmptyIntervalAction(0);
            }

            // Formats the names before the current values advance below, so a pot at index 2 gets
            // pot_2_3 and idle pot_3.
            FormatStates(_progressionConfig.LeftBowlKey, out var leftTransition, out var leftIdle);
            FormatStates(_progressionConfig.RightBowlKey, out var rightTransition, out var rightIdle);

            var results = new List<AbstractIntervalAction>();
            var isReSpin = _reSpinCondition.IsSatisfied(_spinResponseProvider.Current, _spinResponseProvider.Previous);
            var respinMode = _maasResponseProvider.Current.RespinMode;
            var isRespinUpgrade = _isReSpinUpgrade.IsSatisfied();
            // The left pot moves only outside a left-lion re-spin, and never during a re-spin
            // upgrade.
            if (_leftPotNextState > 0)
            {
                if (!isReSpin || respinMode != Slot367RespinMode.LeftLion)
                {
                    if (!isRespinUpgrade)
                    {
                        // isRsTrigger is true when the current mode includes this pot's lion,
                        // which makes its transition end with a roar instead of a puff-up.
                        var isRsTrigger = respinMode == Slot367RespinMode.LeftLion || respinMode == Slot367RespinMode.BothLions;
                        results.Add(
                            GetCombinedTransitionAction(
                                _leftPot.Value,
                                leftTransition,
                                leftIdle,
                                isRsTrigger,
                                _progressionConfig.LeftBowlKey
                            )
                        );
                    }
                }
            }

            if (_rightPotNextState > 0)
            {
                // The right pot moves outside a right-lion re-spin, and during an upgrade in any
                // case.
                if (!isReSpin || respinMode != Slot367RespinMode.RightLion || isRespinUpgrade)
                {
                    var isRsTrigger = respinMode == Slot367RespinMode.RightLion || respinMode == Slot367RespinMode.BothLions;

                    results.Add(
                        GetCombinedTransitionAction(
                            _rightPot.Value,
                            rightTransition,
                            rightIdle,
                            isRsTrigger,
                            _progressionConfig.RightBowlKey
                        )
                    );
                }
            }
            
            // A pot that passed a checkpoint stands at it from now on (its transition's idle), so that its idle state posted
            // again (the end of re-spins of no lion's mode) shows it, not the checkpoint before.
            if (_leftPotNextState > 0 && _leftPotNextState != MaxStateValue)
                _leftPotCurrentState = _leftPotNextState;
            if (_rightPotNextState > 0 && _rightPotNextState != MaxStateValue)
                _rightPotCurrentState = _rightPotNextState;

            // An upgrade discards the transitions collected above; the current values have already
            // been advanced at this point.
            if (isRespinUpgrade)
            {
                return GetReSpinUpgradeTransition();
            }
            // All moving pots start together after a 700 ms delay; when none moves, the parallel
            // group holds no actions.
            return new SeriesAction(new DelayAction(700), new ParallelInterval(results));
        }

        /// <summary>
        /// Plays the upgrade on the pot whose lion was not active before. The previous mode comes
        /// from the previous spin, or from the start-game response when there is none. A previous
        /// LeftLion upgrades the right pot, and any other mode upgrades the left pot.
        /// </summary>
        private AbstractIntervalAction GetReSpinUpgradeTransition()
        {
            var isFreeSpins = _isFreeSpinsCondition.IsSatisfied(_spinResponseProvider.Current, _spinResponseProvider.Previous);

            var respinModePrev = Slot367RespinMode.None;
            if (_maasResponseProvider.Previous != null)
            {
                respinModePrev = _maasResponseProvider.Previous.RespinMode;
            }
            else if (_startGameResponseProvider.Current != null)
            {
                respinModePrev = _startGameResponseProvider.Current.RespinMode;
            }
            
            var isTriggerLeft = respinModePrev == Slot367RespinMode.LeftLion;
            string idleTransition;
            string idleState;
            if (respinModePrev == Slot367RespinMode.LeftLion)
            {
                // Forces the upgraded pot to its threshold's max state and sets its next value to
                // MaxStateValue, so the transition formatted next starts from that state's index.
                UpdateProgress(_progressionConfig.RightBowlKey, ref _rightPotNextState, ref _rightPotCurrentState, true);
                FormatStates(_progressionConfig.RightBowlKey, out idleTransition, out idleState);
            }
            else
            {
                UpdateProgress(_progressionConfig.LeftBowlKey, ref _leftPotNextState, ref _leftPotCurrentState, true);
                FormatStates(_progressionConfig.LeftBowlKey, out idleTransition, out idleState);
            }
            var lionKey = isTriggerLeft ? _progressionConfig.RightBowlKey : _progressionConfig.LeftBowlKey;
            var pot = isTriggerLeft ? _rightPot.Value : _leftPot.Value;
            
            var lionWakeUpAction = _lionsProcessors[isFreeSpins].LionWakeUp(lionKey);
            var potTransitionsAction = GetPotTransitionAction(pot, idleTransition, idleState);
            var bothLionsRoar = _lionsProcessors[isFreeSpins].BothLionsRoar(isReSpin: true);

            // Order: the pot transition, then the lion waking, then both lions roaring alongside a
            // DelayTransitionAction delay.
            return new SeriesAction(
                potTransitionsAction,
                lionWakeUpAction,
                new ParallelInterval(
                    new DelayAction(DelayTransitionAction),
                    bothLionsRoar
                )
            );
        }

        /// <summary>
        /// Plays the pot transition while this pot's lion puffs up. For a re-spin trigger, the lion
        /// instead roars after the transition, with a DelayTransitionAction delay alongside.
        /// </summary>
        private AbstractIntervalAction GetCombinedTransitionAction(
            ControlNode pot,
            string transition,
            string idle,
            bool isRsTrigger,
            string bowlKey
        )
        {
            var isFreeSpins = _isFreeSpinsCondition.IsSatisfied(_spinResponseProvider.Current, _spinResponseProvider.Previous);
            
            var potTransitionsAction = GetPotTransitionAction(pot, transition, idle);

            AbstractIntervalAction results =
                new ParallelInterval(
                    potTransitionsAction,
                    _lionsProcessors[isFreeSpins].LionPuffUp(bowlKey, false)
                );

            if (isRsTrigger)
            {
                results = new SeriesAction(
                    potTransitionsAction,
                    new ParallelInterval(
                        new DelayAction(DelayTransitionAction),
                        _lionsProcessors[isFreeSpins].LionRoar(
                            bowlKey,
                            isReSpin: false
                        )
                    )
                );
            }

            return results;
        }

        private void FormatStates(string key, out string stateTransition, out string idle)
        {
            // Any key other than LeftBowlKey reads the right pot's index.
            var index = key == _progressionConfig.LeftBowlKey ? GetLeftIndex() : GetRightIndex();
            stateTransition = string.Format(PotTransition, index, index + 1);
            idle = string.Format(PotIdle, index + 1);
        }

        /// <summary>
        /// Fills the next and current values of both pots from the current spin's progress. Outside
        /// an upgrade, missing or empty progress returns and leaves both pots' values as they were.
        /// </summary>
        private void UpdateProgression()
        {
            var isReSpinUpgrade = _isReSpinUpgrade.IsSatisfied();
            if (!isReSpinUpgrade)
            {
                if (CurrentProgress is null || CurrentProgress.Items.IsNullOrEmpty())
                {
                    return;
                }
            }

            var respin = _maasResponseProvider.Current.RespinMode;
            var leftRsTrigger = false;
            var rightRsTrigger = false;
            // A pot is a re-spin trigger only when re-spins start or an upgrade runs, and the
            // current mode names its lion or both lions.
            if (_isRsStart.IsSatisfied() || isReSpinUpgrade)
            {
                leftRsTrigger = respin == Slot367RespinMode.LeftLion || respin == Slot367RespinMode.BothLions;
                rightRsTrigger = respin == Slot367RespinMode.RightLion || respin == Slot367RespinMode.BothLions;
            }

            UpdateProgress(_progressionConfig.LeftBowlKey, ref _leftPotNextState, ref _leftPotCurrentState, leftRsTrigger);
            UpdateProgress(_progressionConfig.RightBowlKey, ref _rightPotNextState, ref _rightPotCurrentState, rightRsTrigger);
        }

        /// <summary>
        /// Example with totals [10, 25, 40] and delta [40]: next becomes 40 and current becomes 25,
        /// the highest total below the new one, so the transition runs from 25's index onward. With
        /// an empty delta, next is 0 and current jumps to 40. A key missing from the items keeps
        /// the current value and leaves next at 0.
        /// </summary>
        private void UpdateProgress(string key, ref int nextState, ref int currentState, bool isReSpinTrigger)
        {
            if (isReSpinTrigger)
            {
                // A trigger ignores the progress data: next becomes MaxStateValue, and current
                // becomes the bowl's configured max state.
                nextState = MaxStateValue;
                currentState = key == _progressionConfig.LeftBowlKey
                    ? _progressionConfig.LeftThresholdMaxState
                    : _progressionConfig.RightThresholdMaxState;
                return;
            }

            nextState = 0;
            if (CurrentProgress.Items.TryGetValue(key, out var item))
            {
                if (!item.CheckPointsDelta.IsNullOrEmpty())
                {
                    // Convert.ToInt16 rounds a fractional checkpoint to the nearest whole number
                    // and throws OverflowException outside the Int16 range.
                    nextState = Convert.ToInt16(item.CheckPointsDelta.Max());
                }

                if (item.CheckPointsTotal.IsNullOrEmpty())
                {
                    return;
                }

                var maxCheckPoints = item.CheckPointsTotal.Max();
                if (nextState == 0)
                {
                    currentState = Convert.ToInt16(maxCheckPoints);
                    return;
                }

                // Totals are compared with a 0.001 tolerance, so every entry equal to the maximum
                // is dropped; if nothing is left, current stays unchanged.
                var prev = item.CheckPointsTotal.Where(t => Math.Abs(t - maxCheckPoints) > 0.001f).ToList();
                if (prev.IsNullOrEmpty())
                {
                    return;
                }

                var ch = nextState == 0 ? maxCheckPoints : prev.Max();
                currentState = Convert.ToInt16(ch);
            }
        }

        /// <summary>
        /// Gives the hit state a DelayHit (1000 ms) window before the idle state at the same index
        /// is posted.
        /// </summary>
        private AbstractIntervalAction GetHitAction(ControlNode pot, string hitState, string idleState)
        {
            return new SeriesAction(
                new ParallelInterval(
                    GetNodeActionWithoutException(pot, hitState),
                    new DelayAction(DelayHit)
                ),
                GetNodeActionWithoutException(pot, idleState)
            );
        }

        /// <summary>
        /// Same shape as the hit sequence, with a DelayTransitionAction window before the idle of
        /// the entered index.
        /// </summary>
        private AbstractIntervalAction GetPotTransitionAction(ControlNode pot, string transition, string idle)
        {
            return new SeriesAction(
                new ParallelInterval(
                    GetNodeActionWithoutException(pot, transition),
                    new DelayAction(DelayTransitionAction)
                ),
                GetNodeActionWithoutException(pot, idle)
            );
        }

        /// <summary>
        /// Re-spins count the sticky icons newly added this spin; other spins look for the first
        /// configured cash icon id on the current view reels, so CashIconIds needs at least one
        /// entry.
        /// </summary>
        private bool AnyWildsOnReels()
        {
            if (_reSpinCondition.IsSatisfied(
                    _spinResponseProvider.Current,
                    _spinResponseProvider.Previous))
            {
                return _stickyIconProvider.GetNewStickyIconsIndexes().Any();
            }

            return _maasResponseProvider.Current
                .ViewReels.Find(_iconsConfig.CashIconIds[0])
                .Any();
        }

        private AbstractIntervalAction GetNodeActionWithoutException(ControlNode node, string state)
        {
            // A null state-machine action becomes an empty zero-length action, so the sequences
            // can still be built and run.
            return node.GetStateMachineAction(state) ?? new EmptyIntervalAction(0);
        }
}
