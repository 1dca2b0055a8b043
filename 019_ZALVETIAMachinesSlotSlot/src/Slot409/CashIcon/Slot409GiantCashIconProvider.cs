/*
 * Reads the giant cash icon and its price from the configs and the latest responses. The icon id
 * is taken from the current spin response's view reels at the configured giant icon position, and
 * the multiplier is the configured giant icon size. The price combines the start-game paytable's
 * first prize for that icon with the multiplier, the bet feature value and the start model's bet
 * multiplier.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.CashIcon
{
    public class Slot409GiantCashIconProvider
    {
        private readonly Slot409IconsConfig _iconsConfig;
        private readonly Slot409GiantIconsConfig _giantIconsesConfig;
        private readonly GameFeatureManager _featureManager;
        private readonly IStartGameResponseProvider _startGameResponseProvider;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IResponseProvider<Slot409MaasStartGameModel> _startModel;

        public Slot409GiantCashIconProvider(Slot409IconsConfig iconsConfig,
            Slot409GiantIconsConfig giantIconsesConfig,
            GameFeatureManager featureManager,
            IStartGameResponseProvider startGameResponseProvider,
            IResponseProvider<SpinResponse> responseProvider,
            IResponseProvider<Slot409MaasStartGameModel> startModel)
        {
            _iconsConfig = iconsConfig;
            _giantIconsesConfig = giantIconsesConfig;
            _featureManager = featureManager;
            _startGameResponseProvider = startGameResponseProvider;
            _responseProvider = responseProvider;
            _startModel = startModel;
        }

        public int GetCashIconId()
        {
            var viewReels = _responseProvider.Current.ViewReels;
            var point = _giantIconsesConfig.GiantIconPosition;
            // X indexes the outer list and Y the inner one, so position (2, 1) returns
            // ViewReels[2][1].
            return viewReels[point.X][point.Y];
        }

        public int GiantIconMultiplier()
        {
            return _iconsConfig.GiantIconSize;
        }

        /// <summary>
        /// The expression is evaluated left to right in double arithmetic, since the price is a
        /// double. For example, first prize 1.5, size 2, feature value 100 and bet multiplier 8
        /// give 3, then 300, then 37.5, returned as 37.
        /// </summary>
        public long GetGiantIconPrice()
        {
            // The double prize is multiplied first and the result is cast to long, so only the
            // final fraction is cut off.
            return (long)(GetIconPrice(GetCashIconId()) * GiantIconMultiplier() * 
                   _featureManager.FeatureValue / _startModel.Current.BetMultiplier);
        }

        private double GetIconPrice(int iconId)
        {
            // An icon missing from the paytable prices at 0, which makes the giant price 0;
            // otherwise only the first prize is used, and an empty prize list also yields 0.
            return !_startGameResponseProvider.Response.Paytable.TryGetValue(iconId, out var item) 
                ? 0 
                : item.Prizes.FirstOrDefault();
        }
    }
}
