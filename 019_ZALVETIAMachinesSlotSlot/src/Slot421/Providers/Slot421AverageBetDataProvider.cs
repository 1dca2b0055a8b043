/*
 * Supplies the average bet, preferring the latest spin response and falling back to the start-game
 * response when no spin response exists yet. It reports zero when a spin response shows the
 * current free-spin count at zero while the total free-spin count is positive.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.AverageBet;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers
{
    public class Slot421AverageBetDataProvider : IAverageBetDataProvider
    {
        private readonly IResponseProvider<Slot421MaasStartGameModel> _startGameModelProvider;
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;

        public Slot421AverageBetDataProvider(
            IResponseProvider<Slot421MaasStartGameModel> startGameModelProvider,
            IResponseProvider<Slot421MaasSpinModel> responseProvider)
        {
            _startGameModelProvider = startGameModelProvider;
            _responseProvider = responseProvider;
        }

        public double GetAverageBet()
        {
            // Example: current 0 and total 8 returns 0. With no spin response both
            // null-conditional checks yield null, the comparisons fail, and the start-game value
            // is used.
            if (_responseProvider.Current?.CurrentFreeSpinCount == 0)
            {
                if (_responseProvider.Current?.TotalFreeSpinCount > 0)
                {
                    return 0;
                }
            }

            return _responseProvider.Current?.AverageBet ?? _startGameModelProvider.Current.AverageBet;
        }
    }
}
