/*
 * Maps a base-game spin response into the internal spin model. Reels are converted and transposed
 * first, and their count is fed into the combinations. Then the jackpot wheel icons are located
 * and swapped for the configured jackpot icon, so the model records where they landed while the
 * reels hold the single configured icon. The remaining fields are copied, free-spin counts default
 * to zero, and milestone data passes through the milestone providers with empty dictionaries when
 * absent.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneUpdate;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.Wheel;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Providers.Spin
{
    public class Slot451MaasSpinRouteProvider : IProvider<Slot451MaasSpinResponse, Slot451MaasSpinModel>
    {
        private readonly Slot451WheelDataProvider _wheelDataProvider;
        private readonly ViewReelsProvider _reelsProvider;
        private readonly WinLinesProvider _winLinesProvider;
        private readonly MilestoneStateProvider _milestoneProvider;
        private readonly MilestoneUpdateProvider _milestoneUpdateProvider;
        private readonly Slot451ScatterConfig _scatterConfig;

        public Slot451MaasSpinRouteProvider(
            Slot451WheelDataProvider wheelDataProvider,
            ViewReelsProvider reelsProvider,
            WinLinesProvider winLinesProvider,
            MilestoneStateProvider milestoneProvider,
            MilestoneUpdateProvider milestoneUpdateProvider,
            Slot451ScatterConfig scatterConfig)
        {
            _wheelDataProvider = wheelDataProvider;
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
            _milestoneProvider = milestoneProvider;
            _milestoneUpdateProvider = milestoneUpdateProvider;
            _scatterConfig = scatterConfig;
        }

        public Slot451MaasSpinModel ConvertObject(Slot451MaasSpinResponse obj)
        {
            var model = new Slot451MaasSpinModel();
            Map(obj, model);
            return model;
        }

        public void Map(Slot451MaasSpinResponse source, Slot451MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            target.ViewReels = _reelsProvider
                .ConvertObject(source.GameField).Transpose();
            // Must run before WinLinesProvider.ConvertObject below, which reads the combinations
            // with this reel count.
            if (source.Combinations != null) source.Combinations.ReelCount = target.ViewReels.Count;
            
            // Positions are found before ReplaceIcons; reversing the two steps would search a grid
            // that no longer holds the wheel's icon ids. Sorting by reel then line gives
            // reel-major order, e.g. (0,2), (1,0), (1,1).
            target.JackpotIcons = target.ViewReels
                .Find(_wheelDataProvider.GetJackpotIconsId())
                .OrderBy(i=>i.Reel).ThenBy(i=>i.Line)
                .ToList();
            // GetJackpotIconsId is called a second time here, so both calls must return the same
            // ids for the replaced set to match the recorded positions.
            target.ViewReels.ReplaceIcons(
                _wheelDataProvider.GetJackpotIconsId(),
                _scatterConfig.JackpotIcon);

            target.MysteryIcon = source.MysteryIcon;
            target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            // WinInfo and UserBalance are dereferenced directly, so both must be present in every
            // spin response.
            target.WinAmount = source.WinInfo.WinAmount;
            target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            target.WinType = source.WinType.WinType.ParseValuedEnum<ExtraWinType>(ExtraWinType.None, true);
            target.AverageBet = source.AverageBet;
            target.Bet = source.Bet;
            target.FreeSpinsModeId = source.OrbMode;
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;
            // This is the number of spins won on this spin, kept apart from the running current
            // and total counts; the response provider uses it for the scatter flag and the
            // free-spin start flag.
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
            // Stored as is; the response provider reads its first reward for the re-spin mode and
            // count.
            target.RespinsWon = source.RespinsWon;
            // Null milestone maps are replaced by empty dictionaries so the milestone providers
            // always receive a populated DTO.
            target.MilestonesModel = _milestoneProvider.ConvertObject(
                new MilestonesDto()
                {
                    Milestones = source.Milestones ?? new Dictionary<string, MilestoneItem>()
                });
            target.MilestonesUpdateModel = _milestoneUpdateProvider.ConvertObject(new MilestonesUpdateDto()
            {
                MilestonesUpdate = source.MilestonesUpdate ?? new Dictionary<string, MilestoneUpdateDto>()
            });
        }
    }
}
