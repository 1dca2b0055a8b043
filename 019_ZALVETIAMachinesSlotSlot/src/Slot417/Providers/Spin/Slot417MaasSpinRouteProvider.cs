/*
 * Converts the raw server spin response into the game's spin model. Reels are converted and
 * transposed first, and the combinations object is told the resulting reel count. In fast spin
 * mode the reels are then dimmed by a modifier built from the combination payload. Win lines,
 * award zone, prize pools and personal jackpot data go through injected providers, and the
 * remaining values are copied directly or given defaults.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.AwardZone.Icons;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Providers.Spin
{
    public class Slot417MaasSpinRouteProvider : IProvider<Slot417MaasSpinResponse, Slot417MaasSpinModel>
    {
        private readonly ViewReelsProvider _reelsProvider;
        private readonly WinLinesProvider _winLinesProvider;
        private readonly AwardZoneProvider _awardZoneProvider;
        private readonly PersonalJackpotPrizePoolProvider _personalJackpotPrizePoolProvider;
        private readonly PersonalJackpotProvider _personalJackpotProvider;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;
        private readonly Slot417MainConfig _mainConfig;
        
        public Slot417MaasSpinRouteProvider(
            ViewReelsProvider reelsProvider,
            WinLinesProvider winLinesProvider,
            AwardZoneProvider awardZoneProvider,
            PersonalJackpotPrizePoolProvider personalJackpotPrizePoolProvider,
            PersonalJackpotProvider personalJackpotProvider,
            ISlotFastSpinConditionProvider fastSpinConditionProvider,
            Slot417MainConfig mainConfig)
        {
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
            _awardZoneProvider = awardZoneProvider;
            _personalJackpotPrizePoolProvider = personalJackpotPrizePoolProvider;
            _personalJackpotProvider = personalJackpotProvider;
            _fastSpinConditionProvider = fastSpinConditionProvider;
            _mainConfig = mainConfig;
        }

        public Slot417MaasSpinModel ConvertObject(Slot417MaasSpinResponse obj)
        {
            var spinModel = new Slot417MaasSpinModel();
            Map(obj, spinModel);
            return spinModel;
        }

        public void Map(Slot417MaasSpinResponse source, Slot417MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            // The Count used below is taken after transposing, so it must follow this line to
            // reflect the number of reels.
            target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();
            
            if (source.Combinations != null)
            {
                // Mutates the source combinations before they are stored on the model and passed
                // to the win line provider.
                source.Combinations.ReelCount = target.ViewReels.Count;
            }
            
            if (_fastSpinConditionProvider.IsFastSpinEnabled())
            {
                // When Combinations is null, all three payload arguments are null.
                target.ViewReels.ApplyModifier(new Slot417DimInactiveScatAndCoinsViewReelsModifier(
                    _mainConfig,
                    source.Combinations?.Payload.FreeSpinTrigger,
                    source.Combinations?.Payload.AwardZoneScatterPay,
                    source.Combinations?.Payload.ScatterPay));
            }
            
            target.Combinations = source.Combinations;
            target.MysteryIcon = source.MysteryIcon;
            target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            target.WinAmount = source.WinInfo.WinAmount;
            // An unparseable win type falls back to NONE; the response provider writes this enum
            // back out as text.
            target.WinType = source.WinType.WinType.ParseValuedEnum(ExtraWinType.NONE);
            target.WinInfo = source.WinInfo;
            target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            target.AverageBet = source.AverageBet;
            target.Bet = source.Bet;
            // A missing free spins block gives zero counts and IsAnyFreeSpins false.
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            // A present block with a total of 0 still counts as no free spins.
            target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;
            // Free spins won on this spin, zero when none are reported.
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
            target.RespinsWon = source.RespinsWon;
            target.AwardZone = _awardZoneProvider.ConvertObject(source.AwardZone);
            target.PrizePools = _personalJackpotPrizePoolProvider.ConvertObject(source.PrizePools);
            target.PersonalJackpot = _personalJackpotProvider.ConvertObject(source.PersonalJackpot);
        }
    }
}
