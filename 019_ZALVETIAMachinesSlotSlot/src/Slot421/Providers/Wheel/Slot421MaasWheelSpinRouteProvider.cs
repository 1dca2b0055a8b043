/*
 * Maps the server's wheel-spin reply into the shared spin model, so the wheel result flows through
 * the same model type as a reel spin. It copies win, wheel total, the played wheel, belts,
 * free-spin counters, the first social jackpot and milestones. Reels, win lines and Wheel are not
 * set, so a model from ConvertObject carries no wheel. Route, WinInfo and WheelAccumulatedWin are
 * dereferenced directly and must be present.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.Wheel;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers.Wheel
{
    public class Slot421MaasWheelSpinRouteProvider : IProvider<Slot421MaasWheelSpinResponse, Slot421MaasSpinModel>
    {
        private readonly Slot421PrizeBarBeltConfigProvider _prizeBarBeltConfigProvider;
        private readonly MilestoneStateProvider _milestoneProvider;

        public Slot421MaasWheelSpinRouteProvider(Slot421PrizeBarBeltConfigProvider prizeBarBeltConfigProvider, MilestoneStateProvider milestoneProvider)
        {
            _prizeBarBeltConfigProvider = prizeBarBeltConfigProvider;
            _milestoneProvider = milestoneProvider;
        }

        public Slot421MaasSpinModel ConvertObject(Slot421MaasWheelSpinResponse obj)
        {
            var model = new Slot421MaasSpinModel();
            Map(obj, model);

            return model;
        }

        public void Map(Slot421MaasWheelSpinResponse source, Slot421MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            target.WinAmount = source.WinInfo.WinAmount;
            // A missing win type maps to Regular. A present win type is parsed with None passed as
            // the default.
            target.WinType = source.WinType != null
                ? source.WinType.WinType.ParseValuedEnum(ExtraWinType.None)
                : ExtraWinType.Regular;
            // Unlike the other mappings, the wheel total has no null fallback here.
            target.WheelAccumulatedWin = source.WheelAccumulatedWin.Value;
            // The played wheel is what the wheel data provider later searches for the winning
            // wedge.
            target.PlayedWheel = source.PlayedWheel;

            // Balance is written only when supplied. With a fresh model from ConvertObject it
            // otherwise stays at the default; when Map is given an existing target, the previous
            // balance is kept.
            if (source.UserBalance != null)
            {
                target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            }

            target.AverageBet = source.AvgBet?.AvgBet ?? 0;
            target.BgBeltsByBet = source.BgBeltsByBet;
            target.FsBeltsByBet = source.FsBeltByBet;

            target.BeltAwards = _prizeBarBeltConfigProvider.ConvertAwards(source.BeltAwards);

            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;

            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            // The free-spin accumulated win defaults to 0 when absent.
            target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            // A free-spin block with total 0 still leaves IsAnyFreeSpins false.
            target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;
            target.FreeSpinMode = (Providers.FreeSpins.Slot421FreeSpinModeEnum)(source.FreeSpinMode?.ModeId ?? 0);

            // Only the first social jackpot is kept, and only when the list is non-empty.
            if (source.SocialJackpot != null && !source.SocialJackpot.SocialJackpots.IsNullOrEmpty())
            {
                target.SocialJackpot = source.SocialJackpot.SocialJackpots.FirstOrDefault();
            }

            // Null milestones are replaced with an empty dictionary before conversion.
            target.MilestonesModel = _milestoneProvider.ConvertObject(new Shared.Maas.Api.Dto.Milestone.Milestone.MilestonesDto
            {
                Milestones = source.Milestones ?? new System.Collections.Generic.Dictionary<string, Shared.Maas.Api.Dto.Milestone.Milestone.MilestoneItem>()
            });

            target.NextSkuReward = source.NextSkuReward;
        }
    }
}
