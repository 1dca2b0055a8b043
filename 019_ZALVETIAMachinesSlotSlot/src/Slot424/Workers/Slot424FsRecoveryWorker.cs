/*
 * Restores the footer win display after a free-spins recovery by setting it to the accumulated win
 * from the current start-game response.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Workers
{
    public class Slot424FsRecoveryWorker : IWorker
    {
        private readonly FooterWinAmountController _winAmountController;
        private readonly IResponseProvider<Slot424MaasStartGameModel> _startGameResponseProvider;

        public Slot424FsRecoveryWorker(
            FooterWinAmountController winAmountController,
            IResponseProvider<Slot424MaasStartGameModel> startGameResponseProvider)
        {
            _winAmountController = winAmountController;
            _startGameResponseProvider = startGameResponseProvider;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // Reads the start-game response, not a spin response. Current must be set before this
            // worker runs, since a null value throws here.
            _winAmountController.SetAmount(_startGameResponseProvider.Current.AccumulatedWin);
            return Task.CompletedTask;
        }
    }
}
