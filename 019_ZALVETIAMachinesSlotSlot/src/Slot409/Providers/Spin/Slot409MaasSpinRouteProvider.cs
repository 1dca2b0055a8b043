/*
 * Converts a regular spin response into the spin model. Map first builds the transposed view
 * reels, then uses them for the win-line reel count, mystery icon replacement, chest rewards and
 * multipliers. WinInfo, WinType, UserBalance and Route are dereferenced directly, so the response
 * has to carry them. When the next route is a re-spin, the bowl replacement cells are written into
 * ViewReels before chest rewards are located, so chests see the replaced icons.
 */
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Maas.Model.MysteryIconReplacement;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Providers.Convertors;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Providers.Spin
{
    public class Slot409MaasSpinRouteProvider : IProvider<Slot409MaasSpinResponse, Slot409MaasSpinModel>
    {
        private readonly ISlotMysteryIconProvider _slotMysteryIconProvider;
        private readonly Slot409ReSpinsCounterConvertor _spinsCounterConvertor;
        private readonly ViewReelsProvider _reelsProvider;
        private readonly WinLinesProvider _winLinesProvider;
        private readonly Slot409BowlConvertor _bowlConvertor;
        private readonly Slot409ChestConvertor _chestConvertor;
        private readonly Slot409MultipliersConvertor _multipliersConvertor;

        public Slot409MaasSpinRouteProvider(
            Slot409ReSpinsCounterConvertor spinsCounterConvertor,
            ViewReelsProvider reelsProvider,
            WinLinesProvider winLinesProvider,
            Slot409BowlConvertor bowlConvertor,
            Slot409ChestConvertor chestConvertor,
            ISlotMysteryIconProvider slotMysteryIconProvider,
            Slot409MultipliersConvertor multipliersConvertor)
        {
            _spinsCounterConvertor = spinsCounterConvertor;
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
            _bowlConvertor = bowlConvertor;
            _chestConvertor = chestConvertor;
            _slotMysteryIconProvider = slotMysteryIconProvider;
            _multipliersConvertor = multipliersConvertor;
        }

        public Slot409MaasSpinModel ConvertObject(Slot409MaasSpinResponse obj)
        {
            var result = new Slot409MaasSpinModel();
            Map(obj, result);
            return result;
        }

        public void Map(Slot409MaasSpinResponse source, Slot409MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();
            
            // ReelCount is copied onto the DTO only when combinations exist; the win-line
            // conversion below runs either way.
            if (source.Combinations != null)
            {
                source.Combinations.ReelCount = target.ViewReels.Count;
            }

            target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            target.WinAmount = source.WinInfo.WinAmount;
            target.WinType = source.WinType.WinType.ParseValuedEnum(ExtraWinType.REGULAR);
            target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
            target.AverageBet = source.AverageBet;
            target.Bet = source.Bet;
            target.CollectedWinSum = source.CollectedWinSum;
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            // Requires both a FreeSpins block and a positive total; a block with total 0 gives
            // false. The response provider uses this flag for IsBegin.
            target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
            target.MilestonesModel = _bowlConvertor.Convert(source.Milestones);
            // Re-spin counters are written directly into target.
            _spinsCounterConvertor.Convert(source.ReSpins, target);
            target.RespinMode = source.RespinMode?.Id ?? 0;


            if (source.BowlReplacements != null)
            {
                target.MysteryIconReplacements = _slotMysteryIconProvider.Convert(source.BowlReplacements);

                // Replacements are written into the grid only when the next route is the literal
                // "reSpin"; for other routes the grid keeps the icons from the game field.
                if (target.NextRoute == "reSpin")
                {
                    foreach (var iconReplacement in target.MysteryIconReplacements.IconReplacements)
                    {
                        // Each replacement's X,Y and FromIconId form an IconIndex, and that cell
                        // is set to FromIconId; the positions are applied to the transposed grid.
                        var iconIndex = new IconIndex(iconReplacement.Position.X, iconReplacement.Position.Y,
                            iconReplacement.FromIconId, true);
                        target.ViewReels.ReplaceIcon(iconIndex, iconReplacement.FromIconId);
                    }
                }
            }

            if (source.ChestRewards != null)
            {
                // The chest rewards are converted against the grid after any replacement above.
                target.ChestRewards = _chestConvertor.Convert(source.ChestRewards, target.ViewReels);
            }
            
            if (source.Multipliers != null)
            {
                // Modes 0 and 1, or a missing mode, use the grid as it is; any other mode, such as
                // 3, uses ExtendGameFields(2) for the multiplier conversion.
                var viewReels = IsSingleGridMode(source.RespinMode?.Id ?? 0) ? target.ViewReels : target.ViewReels.ExtendGameFields(2);
                target.Multipliers = _multipliersConvertor.Convert(source.Multipliers, viewReels);
            }
        }

        private bool IsSingleGridMode(int rsModeId) => rsModeId == 0 || rsModeId == 1;
    }
}
