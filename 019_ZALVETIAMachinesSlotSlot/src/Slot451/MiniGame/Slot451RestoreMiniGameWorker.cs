/*
 * Mini-game sequence without the scatter, win-line or footer-amount steps. It puts the spin-stop
 * footer into its busy-spin state, plays the bowl award for the current free-spins mode, shows the
 * mini-game popup and then resets the bowls to default for that mode.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot451.Bowls;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.MiniGame
{
    public class Slot451RestoreMiniGameWorker : IWorker
    {
        private readonly ISpinStopFooter _stopFooter;
        private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
        private readonly IResponseProvider<Slot451MaasStartGameModel> _startModel;
        private readonly Slot451BowlAnimationController _bowlAnimationController;
        private readonly Slot451MiniGameController _miniGameController;

        /// <summary>
        /// Falls back to the start-game model when no spin response exists, and needs that model to
        /// be non-null in that case.
        /// </summary>
        private int FsModeId => _spinModel.Current?.FreeSpinsModeId ?? _startModel.Current.FreeSpinsModeId;
        
        public Slot451RestoreMiniGameWorker(
            Slot451MiniGameController miniGameController,
            Slot451BowlAnimationController bowlAnimationController,
            IResponseProvider<Slot451MaasSpinModel> spinModel,
            IResponseProvider<Slot451MaasStartGameModel> startModel,
            ISpinStopFooter stopFooter
        )
        {
            _miniGameController = miniGameController;
            _bowlAnimationController = bowlAnimationController;
            _spinModel = spinModel;
            _startModel = startModel;
            _stopFooter = stopFooter;
        }
        
        public async Task DoWorkAsync(CancellationToken token)
        {
            // The footer state is set synchronously, before the bowl and popup awaits begin.
            _stopFooter.ToBusySpin();

            await _bowlAnimationController.AwardAsync(FsModeId, token);

            await _miniGameController.ShowPopupAsync(token);

            _bowlAnimationController.Default(FsModeId);
        }
    }
}
