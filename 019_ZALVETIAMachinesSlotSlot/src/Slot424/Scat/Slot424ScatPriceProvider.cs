/*
 * Gives an icon's price as its first paytable prize, scaled by the feature manager's value and
 * divided by the bet multiplier of the model behind _spinModel.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Scat
{
    public class Slot424ScatPriceProvider
    {
        private readonly IResponseProvider<Slot424MaasStartGameModel> _spinModel;
        private readonly IStartGameResponseProvider _startGameResponseProvider;
        private readonly GameFeatureManager _featureManager;

        public Slot424ScatPriceProvider(IResponseProvider<Slot424MaasStartGameModel> spinModel,
            IStartGameResponseProvider startGameResponseProvider, GameFeatureManager featureManager)
        {
            _spinModel = spinModel;
            _startGameResponseProvider = startGameResponseProvider;
            _featureManager = featureManager;
        }

        public double GetIconPrice(int iconId)
        {
            _startGameResponseProvider.Response.Paytable.TryGetValue(iconId, out var item);
            // For example, a first prize of 10, FeatureValue 2 and BetMultiplier 4 give 5. The
            // multiplier comes from the start-game model that _spinModel provides.
            return item.Prizes.FirstOrDefault() * _featureManager.FeatureValue / _spinModel.Current.BetMultiplier;
        }
    }
}
