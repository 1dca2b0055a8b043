/*
 * Works out the coin value shown on a sticky icon. Symbol ids found in the start-game paytable are
 * priced from their first prize, scaled by the feature value and divided by the bet multiplier.
 * Other ids are treated as chests, whose reward comes from the start-game chest data.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Core.BaseGame;
using PayTableItem = ReelsEngine.BaseGame.ReelNetAPI.PayTableItem;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky
{
    public class Slot409StickyPriceProvider
    {
        private readonly GameFeatureManager _featureManager;
        private readonly IResponseProvider<Slot409MaasStartGameModel> _startModel;
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;
        private readonly IStartGameResponseProvider _startGameResponseProvider;

        public Slot409StickyPriceProvider(GameFeatureManager featureManager, IResponseProvider<Slot409MaasStartGameModel> startModel, IStartGameResponseProvider startGameResponseProvider, IResponseProvider<Slot409MaasSpinModel> spinModel)
        {
            _featureManager = featureManager;
            _startModel = startModel;
            _startGameResponseProvider = startGameResponseProvider;
            _spinModel = spinModel;
        }

        public double GetIconPrice(int iconId, IconIndex iconIndex)
        {
            
            PayTableItem priceInfo;
            // For example, first prize 10, feature value 500 and bet multiplier 20 give 10 * 500 /
            // 20 = 250. The cast to double happens before the multiply and divide. An empty Prizes
            // list gives the element default through FirstOrDefault.
            return !_startGameResponseProvider.Response.Paytable.TryGetValue(iconId, out priceInfo) ? GetChestPrice(iconId, iconIndex) : (double)priceInfo.Prizes.FirstOrDefault() * _featureManager.FeatureValue / _startModel.Current.BetMultiplier;
        }

        private double  GetChestPrice(int iconId, IconIndex iconIndex)
        {
            // Chest rewards are read only while no spin response is current. Once a spin model
            // exists, every non-paytable id prices at 0.
            if (_spinModel.Current != null) return 0;
            // Picks the chest whose Position equals this index. A missing start model, chest list
            // or match also yields 0.
            return _startModel.Current?.ChestRewards?.CollectedChests?.FirstOrDefault(i => i.Position.Equals(iconIndex)) ?.Reward ?? 0;
        }
    }
}
