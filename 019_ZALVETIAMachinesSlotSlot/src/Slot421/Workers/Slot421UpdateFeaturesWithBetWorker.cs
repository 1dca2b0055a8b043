/*
 * Writes the feature-adjusted bet values into the footer and refreshes the jackpot panel. It
 * completes synchronously and does not check the token.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Workers
{
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Controller;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers; 
using ZALVETIA.Machines.Slot.Footer;

    public class Slot421UpdateFeaturesWithBetWorker : IWorker
    {
        private readonly GameFeatureManager _gameFeatureManager;
        private readonly IJackpotPanelController _jackpotPanelController;
        private readonly ISpinStopFooter _footer;

        public Slot421UpdateFeaturesWithBetWorker(GameFeatureManager gameFeatureManager, IJackpotPanelController jackpotPanelController, ISpinStopFooter footer)
        {
            _gameFeatureManager = gameFeatureManager;
            _jackpotPanelController = jackpotPanelController;
            _footer = footer;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // Total bet and bet come from two separate GameFeatureManager values,
            // TotalFeatureValue and FeatureValue, so the two footer fields can differ. The jackpot
            // panel update runs only after both fields are set.
            _footer.SetTotalBet(_gameFeatureManager.TotalFeatureValue);
            _footer.SetBet(_gameFeatureManager.FeatureValue);
            _jackpotPanelController.Update();
            return Task.CompletedTask;
        }
    }
}
