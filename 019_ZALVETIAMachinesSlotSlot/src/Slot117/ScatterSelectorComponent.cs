/*
 * Runs the wheel-of-fortune scatter bonus outside free spins and reports its result. Initialize
 * caches per-row durations of icon 1's wild and collapse actions. ScatterOnEntered then runs a
 * fixed sequence: open the popup, initialize the bonus, play the lady's wild animation on reel 2,
 * show the wheel, briefly reactivate the slot scene, run the bonus, play the collapse animation
 * and hand the result to ProcessResult. Every wait uses the machine environment's cancellation
 * token.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Evtero;
using Evtero.Entities;
using ReelsEngine.BaseGame.ReelNetAPI;

using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Scatter;
using ZALVETIA.Machines.Slot.SlotCommon.Slot117;

using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
    class ScatterSelectorComponent : FreeSpinsOrMinigameScatterComponent
    {
        /// <summary>
        /// Delays in milliseconds: WIN_ANIM_DELAY follows the collapse animation, ACTIVE_SLOT_DELAY
        /// is how long the game scene stays active before the bonus runs, and
        /// SHOW_WHEEL_OF_FORTUNE_DELAY follows the wheel's appearance.
        /// </summary>
        const int WIN_ANIM_DELAY = 700;
        const int ACTIVE_SLOT_DELAY = 1000;
        const int SHOW_WHEEL_OF_FORTUNE_DELAY = 200;

        /// <summary>
        /// Indexed by the lady's row on reel 2, so only rows 0 to 2 have a duration; filled in
        /// Initialize.
        /// </summary>
        private readonly int[] _wildDuration = new int[3];
        private readonly int[] _collapseDuration = new int[3];

        private CancellationTokenSource _cancellationTokenSource;

        public ScatterSelectorComponent(ISlotBonus scatterBonus) : base(scatterBonus)
        {

        }

        public override void Initialize()
        {
            base.Initialize();

            // The names wild0 to wild2 and collapse_0 to collapse_2 must exist among icon 1's
            // actions for these lookups to succeed; durations are truncated to whole milliseconds.
            var actions = MachineEnvironment.IconModel.Icon(1).GetActions();
            for (int i = 0; i < 3; i++)
            {
                _wildDuration[i] = (int)actions[string.Format("wild{0}", i)].DurationInMilliseconds;
                _collapseDuration[i] = (int)actions[string.Format("collapse_{0}", i)].DurationInMilliseconds;
            }
            _cancellationTokenSource = MachineEnvironment.CancellationTokenSource;
        }

        protected override void ProcessResult(SlotBonusResult result)
        {
            // A progressive prize bypasses the base handling: the footer gets one win of the prize
            // plus the scatter response's win amount (prize 500 and win 120 send 620), the bonus
            // and popup are reported finished, and the state machine resumes directly.
            if (result.ProgressivePrize > 0)
            {
                var response = GameStateMachine.Scatter.CurrentResponse;

                MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win((long)result.ProgressivePrize + response.WinAmount, 0));
                MachineEnvironment.EventAggregator.SendMessage<SlotEvents.BonusFinished>();
                MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>();

                GameStateMachine.Resume();

                return;
            }

            // (Its footer's sender holds the spin's win back for mini game 15's wheel, whose prize tells it: a wheel that wins
            // none tells it alone.)
            if (SpinResult.minigameId == 15)
            {
                MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(GameStateMachine.Scatter.CurrentResponse.WinAmount, 0));
            }
            base.ProcessResult(result);
        }

        protected override async void ScatterOnEntered()
        {
            // The method is async void, so nothing awaits it; a cancelled wait lands in the catch
            // below and skips every later step, including ProcessResult.
            try
            {
                // Only bonus ids this scatter bonus handles, and only outside free-spin mode
                // (freeSpinModeId -1), start the sequence; any other entry does nothing here.
                if (_scatterBonus.BonusIds.Contains(SpinResult.minigameId) && SpinResult.freeSpinModeId == -1)
                {
                    MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();

                    var bonus = (Slot117ScatterBonus)_scatterBonus;
                    // Both the bonus's Init and its own completion source must finish before the
                    // reels are touched.
                    await Task.WhenAll(bonus.Init(MachineEnvironment.BetManager, MachineEnvironment.SlotScene.GetTransformModel().Scale), bonus.TaskCompletionSource.Task);

                    Entity lady = null;
                    // A result of -1 means no lady icon on reel 2; the lady animations and the
                    // scene activation are then skipped, but the wheel and bonus still run.
                    int ladyLineIndex = GetLadyRowIndex();
                    if (ladyLineIndex >= 0)
                    {
                        lady = GetEntity(2, ladyLineIndex);

                        MachineEnvironment.ReelEngine.StartAnimation(lady, "default");
                        MachineEnvironment.ReelEngine.StartAnimation(lady, string.Format("wild{0}", ladyLineIndex));

                        await GameTimer.Wait(_wildDuration[ladyLineIndex], cancellationToken: _cancellationTokenSource.Token);
                    }

                    var completeShowWheelTask = new TaskCompletionSource<bool>();
                    // Waits for Show and for the completion source it is handed, so the wheel
                    // counts as shown only when both are done.
                    await Task.WhenAll(bonus.Show(completeShowWheelTask, _cancellationTokenSource), completeShowWheelTask.Task);

                    await GameTimer.Wait(SHOW_WHEEL_OF_FORTUNE_DELAY, cancellationToken: _cancellationTokenSource.Token);
                    if (ladyLineIndex >= 0)
                    {
                        // The lady stays hidden while the bonus runs and is shown again afterwards
                        // for the collapse animation.
                        MachineEnvironment.ReelEngine.SetVisible(lady, false);

                        MachineEnvironment.GameScene.Active = true;
                        await GameTimer.Wait(ACTIVE_SLOT_DELAY, cancellationToken: _cancellationTokenSource.Token);
                        MachineEnvironment.GameScene.Active = false;
                    }

                    SlotBonusResult result = await _scatterBonus.Run(base.SpinResult);

                    if (ladyLineIndex >= 0)
                    {
                        MachineEnvironment.ReelEngine.SetVisible(lady, true);

                        MachineEnvironment.ReelEngine.StartAnimation(lady, string.Format("collapse_{0}", ladyLineIndex));
                        // Collapse duration plus WIN_ANIM_DELAY: a 1500 ms collapse gives 2200 ms
                        // before animations stop.
                        await GameTimer.Wait(_collapseDuration[ladyLineIndex], cancellationToken: _cancellationTokenSource.Token);
                        await GameTimer.Wait(WIN_ANIM_DELAY, cancellationToken: _cancellationTokenSource.Token);
                    }

                    MachineEnvironment.ReelEngine.StopAllAnimations();

                    ProcessResult(result);
                }
            }
            catch (OperationCanceledException)
            {
                //do nothing
            }
        }

        /// <summary>
        /// Scans reel 2 of the Stop state's response from the top and returns the first row holding
        /// any lady icon, or -1 when none does.
        /// </summary>
        private int GetLadyRowIndex()
        {
            var response = GameStateMachine.Stop.CurrentResponse;
            var allShowAllWILDsRow = response.ViewReels[2];

            for (int rowIndex = 0; rowIndex < allShowAllWILDsRow.Count; rowIndex++)
            {
                if (Slot117Constants.WOF_LADY_INDEXES.Contains(allShowAllWILDsRow[rowIndex]))
                {
                    return rowIndex;
                }
            }

            return -1;
        }

        private Entity GetEntity(int reel, int line)
        {
            return MachineEnvironment.ReelEngine.GetStopedEntity(reel, line);
        }
    }
}
