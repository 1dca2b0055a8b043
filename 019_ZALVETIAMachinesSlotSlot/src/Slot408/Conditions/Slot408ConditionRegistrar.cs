using System.Linq;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot408.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.Conditions
{
    /// <summary>
    /// The machine's conditions, read from the spin's answer each time they are asked: its free spins' mode (as its
    /// start's action provider asks for it), and the social jackpot panel's anticipation as its last reel stops: the
    /// reels before it show scatters on one short of the three that the scatters pay from (the count is invented).
    /// </summary>
    public class Slot408ConditionRegistrar : IConditionRegistrar
    {
        private const int ScattersToAnticipate = 2;

        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly Slot408IconsConfig _iconsConfig;

        public Slot408ConditionRegistrar(IResponseProvider<SpinResponse> responseProvider, Slot408IconsConfig iconsConfig)
        {
            _responseProvider = responseProvider;
            _iconsConfig = iconsConfig;
        }

        public void RegisterConditions(IConditionProvider conditionProvider)
        {
            conditionProvider.RegisterCondition(Slot408ConditionConstants.IsFreeSpinMode, new IsFreeSpins<SpinResponse>());
            conditionProvider.RegisterCondition(Slot408ConditionConstants.IsJackpotAnticipation, new FuncCondition(IsJackpotAnticipation));
        }

        private bool IsJackpotAnticipation()
        {
            var viewReels = _responseProvider.Current?.ViewReels;
            if (viewReels == null)
                return false;

            return viewReels.Take(viewReels.Count - 1).Count(reel => reel.Any(_iconsConfig.ScatterIcons.Contains)) >= ScattersToAnticipate;
        }
    }
}
