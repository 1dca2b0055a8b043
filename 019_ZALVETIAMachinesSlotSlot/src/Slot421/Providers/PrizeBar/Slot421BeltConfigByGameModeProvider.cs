/*
 * Picks the prize-bar belt list for the current game mode. It first refreshes the belt config from
 * the shared belt config provider. It then reads the latest spin response, or the start-game
 * response when no spin has arrived yet. From these it chooses between the free-spin belt, the
 * super-free-spin belt and the base-game belt.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model.PrizeBar;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers.PrizeBar
{
    public class Slot421BeltConfigByGameModeProvider
    {
        private readonly IResponseProvider<Slot421MaasStartGameModel> _startGameModelProvider;
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly Slot421PrizeBarBeltConfigProvider _config;

        public Slot421BeltConfigByGameModeProvider(IResponseProvider<Slot421MaasStartGameModel> startGameModelProvider,
            IConditionProvider conditionProvider, IResponseProvider<Slot421MaasSpinModel> responseProvider,
            Slot421PrizeBarBeltConfigProvider config)
        {
            _startGameModelProvider = startGameModelProvider;
            _responseProvider = responseProvider;
            _config = config;

            conditionProvider.GetCondition<ICondition>("IsFreeSpins");
            conditionProvider.GetCondition<ICondition>("IsFreeSpinsRecoveryOrFreeSpins");
        }

        public List<Slot421PrizeModel> GetBeltConfigByMode()
        {
            // Refreshed on every call, so each result reflects the current config; a null config
            // makes every branch below return null.
            var beltConfig = _config.UpdateSpinBeltConfigModel();

            // Because && binds tighter than ||, a spin response always wins. The start-game route
            // is read only when no spin response exists, and in that case the start-game Current
            // must be non-null.
            if ((_responseProvider.Current != null && _responseProvider.Current.NextRoute == "freeSpin"
                                                   || _responseProvider.Current == null &&
                                                   _startGameModelProvider.Current.NextRoute == "freeSpin"))
            {
                // Every mode except SuperFreeSpins gets FsBelt, so a mode of 0 (an unset mode)
                // also picks the ordinary free-spin belt.
                return (_responseProvider.Current?.FreeSpinMode ?? _startGameModelProvider.Current.FreeSpinMode) != Providers.FreeSpins.Slot421FreeSpinModeEnum.SuperFreeSpins
                    ? beltConfig?.FsBelt
                    : beltConfig?.SfsBelt;
            }

            return beltConfig?.BgBelt;
        }
    }
}
