using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot377.Providers.StartGame
{
    /// <summary>
    /// Slot377's pay table from the start's answer (417's start route's, whose module the machine's is): an icon's first
    /// prize, 0 where the table has none.
    /// </summary>
    public class Slot377MaasPayTableProvider : ISlot377MaasPayTableProvider
    {
        private readonly IResponseProvider<Slot417MaasStartGameModel> _startGameResponseProvider;

        public Slot377MaasPayTableProvider(IResponseProvider<Slot417MaasStartGameModel> startGameResponseProvider)
        {
            _startGameResponseProvider = startGameResponseProvider;
        }

        public double GetPrice(int iconId)
        {
            var item = _startGameResponseProvider.Current?.PayTable?.FirstOrDefault(paytableItem => paytableItem.id == iconId);
            return item?.prizes?.Count > 0 ? item.prizes[0] : 0;
        }
    }
}
