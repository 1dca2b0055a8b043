/*
 * Runs the wheel bonus for a scatter: on entering the scatter state it proceeds only when the
 * spin's minigame id belongs to this bonus, announces an open popup, loads round parameters from
 * the bet manager, scene scale and shared cancellation source, then shows the wheel. A click on
 * the wheel button runs the bonus against the current spin result, stops reel animations and
 * routes the outcome to the jackpot message, the coins sequence or the base result handling. Each
 * awaited step catches OperationCanceledException and releases the bonus resources instead of
 * letting the cancellation escape the event handler.
 */
using System.Linq;
using Evtero.Ext;
using ZALVETIA.Machines.Slot.Slot.Slot134.Scatter;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using static ZALVETIA.Machines.Slot.Events.BonusEndEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.Scatter
{
    internal class Slot177WheelOfFortuneComponent : Slot134WheelOfFortuneComponent
    {
        private readonly Slot177WheelOfFortuneBonus _scatterGame;

        public Slot177WheelOfFortuneComponent(Slot177WheelOfFortuneBonus scatterGame) : base(scatterGame)
        {
            _scatterGame = scatterGame;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _scatterGame.OnButtonClicked += OnButtonClicked;
        }

        public override void Unsubscribe()
        {
            _scatterGame.OnButtonClicked -= OnButtonClicked;
            base.Unsubscribe();
        }

        protected override async void ScatterOnEntered()
        {
            // Scatter entries for minigame ids this bonus does not list are ignored here.
            if (!_scatterGame.BonusIds.Contains(SpinResult.minigameId))
            {
                return;
            }

            try
            {
                // The message is not awaited, so round setup starts without waiting for its
                // listeners.
                MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsOpened>();
                await _scatterGame.SetRoundParametersAsync(MachineEnvironment.BetManager, MachineEnvironment.SlotScene.GetTransformModel().Scale,
                    MachineEnvironment.CancellationTokenSource);
                await _scatterGame.ShowAsync();
            }
            catch (System.OperationCanceledException)
            {
                _scatterGame.CleanResources();
            }
        }

        private async void OnButtonClicked()
        {
            try
            {
                var result = await _scatterGame.Run(SpinResult);
                MachineEnvironment.ReelEngine.StopAllAnimations();
                SelectResultAsync(result);
            }
            catch (System.OperationCanceledException)
            {
                _scatterGame.CleanResources();
            }
        }

        private async void SelectResultAsync(SlotBonusResult result)
        {
            // Jackpot is checked first, so a jackpot result that also carries a progressive prize
            // takes the jackpot path.
            if (result.IsJackpotWon)
            {
                ProcessJackpotResult();
            }
            else if (result.ProgressivePrize > 0)
            {
                try
                {
                    await ProcessCoinsResultAsync(result);
                }
                catch (System.OperationCanceledException)
                {
                    _scatterGame.CleanResources();
                }
            }
            else
            {
                ProcessResult(result);
            }
        }

        private void ProcessJackpotResult()
        {
            MachineEnvironment.EventAggregator.SendMessage<BonusJackpotWin>();
        }

        protected override async System.Threading.Tasks.Task ProcessCoinsResultAsync(SlotBonusResult result)
        {
            var response = GameStateMachine.Scatter.CurrentResponse;
            // The chosen scatter info id is written into the scatter response before the coins
            // sequence, which receives that same response.
            response.freeSpinModeId = result.ScatterInfo.Id;
            // The using block disposes the coins component even when processing is cancelled and
            // the exception propagates to the caller.
            using (var coins = new Slot177CoinsComponent(MachineEnvironment))
            {
                await coins.LoadAsync();
                await coins.ProcessAsync(result, response, MachineEnvironment.CancellationTokenSource.Token);
            }
        }
    }
}
