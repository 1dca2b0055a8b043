using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot367.Providers.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Providers;
using Evtero;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Providers.Spin
{
    /// <summary>
    /// Reads a spin's, free spin's or re-spin's answer into the spin model (as 424's route provider): the field reel by
    /// reel, its win lines, the route, the balance, the free spins and re-spins, the re-spins' coins and, through the
    /// collectors' provider, what each collector gathers.
    /// </summary>
    public class Slot367MaasSpinRouteProvider : IProvider<Slot367MaasSpinResponse, Slot367MaasSpinModel>
    {
        private readonly ViewReelsProvider _reelsProvider;
        private readonly WinLinesProvider _winLinesProvider;
        private readonly ISlot414CollectIconsProvider _collectIconsProvider;

        public Slot367MaasSpinRouteProvider(ViewReelsProvider reelsProvider, WinLinesProvider winLinesProvider,
            ISlot414CollectIconsProvider collectIconsProvider)
        {
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
            _collectIconsProvider = collectIconsProvider;
        }

        public Slot367MaasSpinModel ConvertObject(Slot367MaasSpinResponse obj)
        {
            var model = new Slot367MaasSpinModel();
            Map(obj, model);
            return model;
        }

        public void Map(Slot367MaasSpinResponse source, Slot367MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            target.GameField = source.GameField;
            target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();
            if (source.Combinations != null)
            {
                // The win lines' converter reads the reels' count from the combinations.
                source.Combinations.ReelCount = target.ViewReels.Count;
            }

            target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            target.WinAmount = source.WinInfo?.WinAmount ?? 0;
            target.WinType = (source.WinType?.WinType).ParseValuedEnum(ExtraWinType.None);
            target.BalanceInCoins = source.UserBalance?.BalanceInCoins ?? 0;
            target.Bet = source.Bet;
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
            target.AccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            // (in free spins that is their win so far, as 414's end of re-spins reads it)
            target.FreeSpinAccumulatedWin = target.TotalFreeSpinCount > 0 ? target.AccumulatedWin : 0;

            // Only the first counter tells the re-spins.
            var counter = source.ReSpins?.Counters?.FirstOrDefault();
            target.ReSpinCount = counter?.CurrentAmount ?? 0;
            target.TotalReSpinCount = counter?.TotalAmount ?? 0;
            target.RespinMode = (Slot367RespinMode)(source.RespinMode?.Id ?? 0);
            target.IsReSpinFromFreeSpin = source.IsReSpinFromFreeSpin;

            target.ScatValues = ToScatValues(source.ScatValues);
            target.IconBoostUpgrades = source.IconBoostUpgrades;
            target.SocialJackpot = source.SocialJackpot;
            target.ProgressUpdate = source.ProgressUpdate;
            if (target.ScatValues != null)
            {
                target.CollectIcons = _collectIconsProvider.Convert(source.CollectIcons, target.ScatValues);
            }
        }

        /// <summary>The coins of an answer: each cell's key ("reel_X_Y") with its prizes by side ("left", "right").</summary>
        public static Slot367ScatValues ToScatValues(Dictionary<string, Dictionary<string, long>> values)
        {
            if (values == null)
            {
                return null;
            }

            return new Slot367ScatValues(values.Select(cell =>
            {
                var parts = cell.Key.Split('_');
                var prizes = new Dictionary<Slot367ScatPrizeSide, long>();
                if (cell.Value.TryGetValue(Slot367BoostUpgradesProvider.Left, out var left))
                {
                    prizes[Slot367ScatPrizeSide.LeftPrize] = left;
                }

                if (cell.Value.TryGetValue(Slot367BoostUpgradesProvider.Right, out var right))
                {
                    prizes[Slot367ScatPrizeSide.RightPrize] = right;
                }

                return new Slot367ScatValue(prizes, new Point(int.Parse(parts[1]), int.Parse(parts[2])));
            }).ToList());
        }
    }
}
