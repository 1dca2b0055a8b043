/*
 * Restores the regular-game state when free spins end. It hides the free-spin counter, switches
 * the background back, puts the feature manager's bet and total bet into the footer and broadcasts
 * them as a BetChanged message. It then clears the shared average-bet value and finally announces
 * the accumulated free-spin win. All work runs synchronously, and the method returns an already
 * completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot408.Background;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Workers
{
    public class Slot421EndFreeSpinsWorker: IWorker
    {
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly IEventAggregator _eventAggregator;
        private readonly IGameSession _gameSession;
        private readonly Slot408BackgroundController _backgroundController;
        private readonly ICustomFreeSpinsIndicatorController _indicatorController;
        private readonly ISpinStopFooter _footer;
        private readonly GameFeatureManager _gameFeatureManager;
        private readonly ISlotSharedDataStorage _sharedDataStorage;

        public Slot421EndFreeSpinsWorker(
            IResponseProvider<Slot421MaasSpinModel> responseProvider,
            IEventAggregator eventAggregator,
            IGameSession gameSession,
            Slot408BackgroundController backgroundController,
            ICustomFreeSpinsIndicatorController indicatorController,
            ISpinStopFooter footer,
            GameFeatureManager gameFeatureManager,
            ISlotSharedDataStorage sharedDataStorage)
        {
            _responseProvider = responseProvider;
            _eventAggregator = eventAggregator;
            _gameSession = gameSession;
            _backgroundController = backgroundController;
            _indicatorController = indicatorController;
            _footer = footer;
            _gameFeatureManager = gameFeatureManager;
            _sharedDataStorage = sharedDataStorage;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // A cancelled token skips every step, including the win message.
            if (token.IsCancellationRequested)
            {
                return Task.CompletedTask;
            }

            _indicatorController.HideIndicator();
            _backgroundController.ChangeBackground(false);
            // Unlike at the start of free spins, bet and total bet can differ here:
            // TotalFeatureValue goes to the total and FeatureValue to the bet.
            _footer.SetTotalBet(_gameFeatureManager.TotalFeatureValue);
            _footer.SetBet(_gameFeatureManager.FeatureValue);
            // The bet update is sent before the win message below, so listeners see the restored
            // bet first.
            _eventAggregator.SendMessage(new BetChanged(_gameFeatureManager.FeatureValue, _gameFeatureManager.TotalFeatureValue));
            // Removes the key the begin-free-spins worker sets when an average bet is in play; the
            // call is made on every run, whether or not that key was set.
            _sharedDataStorage.Clear("AverageBetSocialJackpot");
            // The whole accumulated free-spin win is announced as a single Win, which the slot adds
            // to the coins.
            var win = _responseProvider.Current.FreeSpinAccumulatedWin;
            _eventAggregator.SendMessage(new SlotEvents.Win(win, win));

            return Task.CompletedTask;
        }
    }
}
