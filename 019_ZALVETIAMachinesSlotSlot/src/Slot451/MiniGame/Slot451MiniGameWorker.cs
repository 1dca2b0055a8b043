/*
 * Worker step that plays the mini-game trigger sequence. It first runs the single scatter process.
 * Next it awaits two tasks together: a three-of-a-kind win-line action, and, only when a spin
 * response exists, an animation of the footer total win to the accumulated free-spin win. It then
 * plays the bowl award for the current free-spins mode and shows the mini-game popup. Last, it
 * resets the bowls to default for that mode and sets the footer amount to 0. Every step other than
 * that pair is awaited in order.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Slot.Slot451.Bowls;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.MiniGame
{
    public class Slot451MiniGameWorker : IWorker
    {
        private readonly Slot451FreeSpinsConfig _freeSpinsConfig;
        private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
        private readonly IResponseProvider<Slot451MaasStartGameModel> _startModel;
        private readonly Slot451BowlAnimationController _bowlAnimationController;
        private readonly Slot451MiniGameController _miniGameController;
        private readonly Slot451ScatExecutionController _scatExecutionController;
        private readonly IFramePulse _framePulse;
        private readonly WinLineActionFactory _winLineFactory;
        private readonly IFooterWinAmountController _totalWinController;

        /// <summary>
        /// Read on each use. It takes the mode id from the current spin response and falls back to
        /// the start-game model, which must then be non-null.
        /// </summary>
        private int _fsModeId => _spinModel.Current?.FreeSpinsModeId ?? _startModel.Current.FreeSpinsModeId;
        
        public Slot451MiniGameWorker(
            Slot451FreeSpinsConfig freeSpinsConfig,
            IResponseProvider<Slot451MaasSpinModel> spinModel,
            IResponseProvider<Slot451MaasStartGameModel> startModel,
            Slot451BowlAnimationController bowlAnimationController,
            Slot451MiniGameController miniGameController,
            Slot451ScatExecutionController scatExecutionController,
            IFramePulse framePulse,
            WinLineActionFactory winLineFactory,
            IFooterWinAmountController totalWinController
        )
        {
            _freeSpinsConfig = freeSpinsConfig;
            _spinModel = spinModel;
            _startModel = startModel;
            _bowlAnimationController = bowlAnimationController;
            _miniGameController = miniGameController;
            _scatExecutionController = scatExecutionController;
            _framePulse = framePulse;
            _winLineFactory = winLineFactory;
            _totalWinController = totalWinController;
        }
        
        public async Task DoWorkAsync(CancellationToken token)
        {
            await _scatExecutionController.ExecuteSingleScatProcessAsync(token);

            // WhenAll waits for both tasks, and WithCancellation lets the token end that wait.
            await Task.WhenAll(
                _framePulse.StartActionAsync(_winLineFactory.Create(WinLineActionType.ThreeOfAKind), token),
                _spinModel.Current != null
                    ? _totalWinController.SetAmountAsync(_spinModel.Current.FreeSpinAccumulatedWin, _freeSpinsConfig.WinBoxAnimationDelay, token)
                    : Task.CompletedTask
            ).WithCancellation(token);
            
            // Both this call and Default below read _fsModeId again, so they use whatever mode id
            // the models hold at each moment.
            await _bowlAnimationController.AwardAsync(_fsModeId, token);

            await _miniGameController.ShowPopupAsync(token);

            _bowlAnimationController.Default(_fsModeId);
            
            // The footer amount is cleared only after the popup flow has finished.
            _totalWinController.SetAmount(0);
        }
    }
}
