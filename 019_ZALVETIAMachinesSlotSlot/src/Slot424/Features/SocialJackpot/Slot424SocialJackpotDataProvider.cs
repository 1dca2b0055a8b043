using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Features.SocialJackpot
{
    /// <summary>The social jackpot the last spin won: its answer's first social jackpot's win, none where it gave none.</summary>
    public class Slot424SocialJackpotDataProvider
    {
        private readonly IResponseProvider<Slot424MaasSpinModel> _spinModel;

        public Slot424SocialJackpotDataProvider(IResponseProvider<Slot424MaasSpinModel> spinModel)
        {
            _spinModel = spinModel;
        }

        public long GetWin()
        {
            var jackpots = _spinModel.Current?.SocialJackpot?.SocialJackpots;
            return jackpots == null || jackpots.Count == 0 ? 0 : jackpots[0].JackpotWin;
        }
    }
}
