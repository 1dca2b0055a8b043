/*
 * Maps the server's spin reply into the internal spin model that the response provider and the
 * belt and wheel readers consume. Delegates reels, win lines, wheel, belt awards, nudges and
 * milestones to injected converters. Simple counters and amounts are copied with zero defaults for
 * missing blocks. Route, WinInfo, WinType and UserBalance are dereferenced directly, so the reply
 * must carry them.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.PrizeBar;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers.Spin
{
    public class Slot421MaasSpinRouteProvider : IProvider<Slot421MaasSpinResponse, Slot421MaasSpinModel>
    {
        private readonly ViewReelsProvider _reelsProvider;
        private readonly WinLinesProvider _winLinesProvider;
        private readonly Slot421BonusProvider _bonusProvider;
        private readonly Slot421PrizeBarBeltConfigProvider _prizeBarBeltConfigProvider;
        private readonly Slot421NudgeProvider _nudgeProvider;
        private readonly MilestoneStateProvider _milestoneProvider;

        public Slot421MaasSpinRouteProvider(ViewReelsProvider reelsProvider, WinLinesProvider winLinesProvider,
            Slot421BonusProvider bonusProvider, Slot421PrizeBarBeltConfigProvider prizeBarBeltConfigProvider,
            Slot421NudgeProvider nudgeProvider, MilestoneStateProvider milestoneProvider)
        {
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
            _bonusProvider = bonusProvider;
            _prizeBarBeltConfigProvider = prizeBarBeltConfigProvider;
            _nudgeProvider = nudgeProvider;
            _milestoneProvider = milestoneProvider;
        }

        public Slot421MaasSpinModel ConvertObject(Slot421MaasSpinResponse obj)
        {
            var model = new Slot421MaasSpinModel();
            Map(obj, model);

            return model;
        }

        public void Map(Slot421MaasSpinResponse source, Slot421MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            // The converted reels are transposed before storing, so ViewReels.Count is the count
            // of the transposed outer list.
            target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();

            // ReelCount must be stamped on the combinations before the win-line conversion below
            // reads them. Moving this after that call would convert with a stale count.
            if (source.Combinations != null)
            {
                source.Combinations.ReelCount = target.ViewReels.Count;
            }

            target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            target.WinAmount = source.WinInfo.WinAmount;
            // ExtraWinType.None is passed as the default for the parse.
            target.WinType = source.WinType.WinType.ParseValuedEnum(ExtraWinType.None);
            target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
            target.AverageBet = source.AvgBet?.AvgBet ?? 0;
            target.Bet = source.Bet?.Value ?? 0;
            // Missing free-spin data yields 0 for both counters.
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            // Both a present free-spin block and a positive total are needed. A block with total 0
            // still counts as no free spins.
            target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
            // An absent mode becomes 0 cast to the enum, which the belt selector treats as a
            // non-super free-spin mode.
            target.FreeSpinMode = (Providers.FreeSpins.Slot421FreeSpinModeEnum)(source.FreeSpinMode?.ModeId ?? 0);

            // Wheel and its accumulated win are set only when the reply initializes a wheel.
            // Otherwise Wheel keeps the new model's default, and IsBonus ends up false downstream.
            if (source.InitializedWheel != null)
            {
                target.Wheel = _bonusProvider.Convert(source.InitializedWheel.Wheel);
                target.WheelAccumulatedWin = source.WheelAccumulatedWin?.Value ?? 0;
            }

            target.BgBeltsByBet = source.BgBeltsByBet;
            target.FsBeltsByBet = source.FsBeltByBet;
            target.BeltAwards = _prizeBarBeltConfigProvider.ConvertAwards(source.BeltAwards);

            // The nudge is null when the reply has no reel to nudge.
            target.ReelToNudge = source.ReelToNudge != null
                ? _nudgeProvider.ConvertObject(source.ReelToNudge)
                : null;

            // A missing milestone map is replaced by an empty dictionary, so the milestone
            // converter always receives a dictionary.
            target.MilestonesModel = _milestoneProvider.ConvertObject(new Shared.Maas.Api.Dto.Milestone.Milestone.MilestonesDto
            {
                Milestones = source.Milestones ?? new System.Collections.Generic.Dictionary<string, Shared.Maas.Api.Dto.Milestone.Milestone.MilestoneItem>()
            });
        }
    }
}
