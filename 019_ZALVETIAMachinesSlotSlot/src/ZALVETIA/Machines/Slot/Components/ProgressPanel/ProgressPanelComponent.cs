using System;
using System.Linq;
using System.Threading.Tasks;
using Evtero.Events;
using ReelsEngine;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Slot.Components.ProgressPanel
{
    /// <summary>
    /// Runs a progress panel after each spin: the panel shows the progress of the spin's progressive
    /// state of its id (WithId); when it fills, its bonus plays; then the slot is told the bonus's prize. A bonus still pending in the start's answer (its mini game id) plays
    /// as the slot goes from its start to idle.
    /// </summary>
    public class ProgressPanelComponent<TProgressPanel> : EnvironmentComponent, IRunnerComponent
        where TProgressPanel : IProgressPanel
    {
        protected readonly TProgressPanel _progressPanel;
        protected readonly ISlotBonus _progressBonus;

        private long _bonusWin;

        public ProgressPanelComponent(TProgressPanel progressPanel, ISlotBonus progressBonus)
        {
            _progressPanel = progressPanel;
            _progressBonus = progressBonus;
        }

        /// <summary>The id of the progressive state the panel shows.</summary>
        protected int ProgressId { get; private set; }

        /// <summary>The panel's progressive state in the current spin's result (null when it has none).</summary>
        protected virtual ProgressiveState ProgressiveState =>
            SpinResult?.progressiveStates?.FirstOrDefault(state => state.id == ProgressId);

        public ProgressPanelComponent<TProgressPanel> WithId(int id)
        {
            ProgressId = id;
            return this;
        }

        public override void Initialize()
        {
            _progressPanel.Initialize(ProgressiveState, MachineEnvironment);
            _progressBonus.Initialize(MachineEnvironment);
        }

        public override void Subscribe()
        {
            // The panel found before the game starts: a recovery told as it starts reaches it before Initialize.
            _progressPanel.FindPanel(MachineEnvironment);
            GameStateMachine.InitToIdle.Triggered += OnInitToIdle;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.InitToIdle.Triggered -= OnInitToIdle;
            }

            _progressBonus.Unload();
        }

        public virtual async void Run(Awaiter<bool> awaiter)
        {
            awaiter?.AddRef();
            try
            {
                var progressiveState = ProgressiveState;
                if (progressiveState != null)
                {
                    var progressResult = await _progressPanel.UpdateProgressAsync(SpinResult, progressiveState);
                    await ProgressBonus(progressResult, progressiveState);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                awaiter?.Release();
            }

            SendWinMessage();
        }

        /// <summary>Plays the bonus when the panel filled.</summary>
        protected virtual async Task ProgressBonus(ProgressResult progressResult, ProgressiveState progressiveDto)
        {
            if (progressResult.IsBonus)
            {
                ProcessBonusResult(await _progressBonus.Run(SpinResult));
            }
        }

        /// <summary>The bonus's prize is paid with the spin's win.</summary>
        protected virtual void ProcessBonusResult(SlotBonusResult result)
        {
            _bonusWin += (long)result.ProgressivePrize;
        }

        /// <summary>The slot is told the bonus's prize, if any (the spin's own win is the footer sender's, told as it stops).</summary>
        protected virtual void SendWinMessage()
        {
            if (_bonusWin > 0)
                MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(_bonusWin, SpinResult.freeSpinsAmount));
            _bonusWin = 0;
        }

        /// <summary>Plays a bonus of this panel that the start's answer left pending.</summary>
        protected virtual async void OnInitToIdle(Event @event)
        {
            if (SpinResult == null || !_progressBonus.BonusIds.Contains(SpinResult.minigameId))
            {
                return;
            }

            try
            {
                ProcessBonusResult(await _progressBonus.Run(SpinResult));
                SendWinMessage();
            }
            catch (OperationCanceledException)
            {
            }
        }
    }

    /// <summary>A progress panel component over any panel.</summary>
    public class ProgressPanelComponent : ProgressPanelComponent<IProgressPanel>
    {
        public ProgressPanelComponent(IProgressPanel progressPanel, ISlotBonus progressBonus)
            : base(progressPanel, progressBonus)
        {
        }
    }
}
