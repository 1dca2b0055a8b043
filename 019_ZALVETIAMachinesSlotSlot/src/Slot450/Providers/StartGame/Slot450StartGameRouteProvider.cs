/*
 * Maps a start-game response onto the start-game model. It copies bet choices, reels, free-spin
 * state, jackpots and balance. It builds a paytable from the scatter icons and converts frames,
 * the first wheel and the milestone data through their providers. A bet model is always produced,
 * falling back to the last bet as a regular bet. Unlike the spin routes, the reels are converted
 * but not transposed.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneConfiguration;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Frames;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Wheel;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.StartGame;

public class Slot450StartGameRouteProvider : IProvider<Slot450MaasStartGameResponse, Slot450MaasStartGameModel>
{
    /// <summary>
    /// Gives paytable names such as "SCAT_7" for icon id 7.
    /// </summary>
    private const string ScatTemplate = "SCAT_{0}";

    private readonly ViewReelsProvider _viewReelsProvider;
    private readonly SocialJackpotBonusProvider _socialJackpotBonusProvider;
    private readonly ISlot450FrameProvider _frameProvider;
    private readonly Slot450BonusDataProvider _bonusProvider;
    private readonly MilestoneStateProvider _milestoneProvider;
    private readonly MilestoneConfigurationProvider _milestoneConfigurationProvider;

    public Slot450StartGameRouteProvider(
        ViewReelsProvider viewReelsProvider,
        SocialJackpotBonusProvider socialJackpotBonusProvider,
        ISlot450FrameProvider frameProvider,
        Slot450BonusDataProvider bonusProvider,
        MilestoneStateProvider milestoneProvider,
        MilestoneConfigurationProvider milestoneConfigurationProvider
    )
    {
        _viewReelsProvider = viewReelsProvider;
        _socialJackpotBonusProvider = socialJackpotBonusProvider;
        _frameProvider = frameProvider;
        _bonusProvider = bonusProvider;
        _milestoneProvider = milestoneProvider;
        _milestoneConfigurationProvider = milestoneConfigurationProvider;
    }

    public Slot450MaasStartGameModel ConvertObject(Slot450MaasStartGameResponse obj)
    {
        var target = new Slot450MaasStartGameModel();
        Map(obj, target);
        return target;
    }

    public void Map(Slot450MaasStartGameResponse source, Slot450MaasStartGameModel target)
    {
        target.NextRoute = source.Route.Next;
        // Each bet key is parsed with long.Parse, so a non-numeric key throws FormatException.
        target.Bets = source.Bets.Bets.Select(i => long.Parse(i.Key)).ToList();
        // DynamicMaxBet is set only when HigherMaxBet is true, and then it carries OriginalMaxBet;
        // otherwise it is null.
        target.DynamicMaxBet = source.Bets.HigherMaxBet ? new() { OriginalMaxBet = source.Bets.OriginalMaxBet } : null;
        target.LastBet = source.Bets.LastBet;
        target.ViewReels = _viewReelsProvider.ConvertObject(source.GameField);
        target.PayTable = GetPayTableItems(source.ScatIcons);
        target.FreeSpins = source.FreeSpins;
        // FreeSpins is copied as it stands and may be null, while TotalFreeSpinAmount and
        // AccumulatedWin fall back to 0.
        target.TotalFreeSpinAmount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
        target.AccumulatedWin = source.AccumulatedWin?.Value ?? 0;
        target.Jackpots = source.Jackpots;
        target.ReSpinAccumulatedWin = source.ReSpinAccumulatedWin;

        if (source.UserStatus != null)
        {
            target.BalanceInCoins = source.UserStatus.BalanceInCoins;
        }

        // The social jackpot bonus goes to its provider even when absent, so that provider decides
        // the result for null.
        target.CommunalJackpotsBonusModel = _socialJackpotBonusProvider.ConvertObject(source.SocialJackpotBonus);

        if (source.FramesByBetInfo != null)
        {
            target.FramesByBet = _frameProvider.Convert(source.FramesByBetInfo);
        }

        if (source.FramesFreeSpins != null)
        {
            target.FramesFreeSpins = _frameProvider.ConvertFreeSpins(source.FramesFreeSpins);
        }

        if (source.WheelsStatus != null)
        {
            // Only the first wheel status is used. An empty list leaves Wheel unassigned, and
            // Wheels must be non-null whenever WheelsStatus is present.
            var wheelStatus = source.WheelsStatus.Wheels.FirstOrDefault();

            if (wheelStatus != null)
            {
                target.Wheel = _bonusProvider.Convert(wheelStatus);
            }
        }

        // With no Bet section, the model uses LastBet as a regular bet. LastBet 100 gives Value
        // 100 and BetType Regular. Otherwise Mode is parsed into BetType.
        target.BetModel = source.Bet != null ? new()
        {
            Value = source.Bet.Value,
            BetType = source.Bet.Mode.ParseValuedEnum<ZALVETIA.Machines.Shared.Maas.Model.Bet.BetType>(),
        } : new()
        {
            Value = source.Bets.LastBet,
            BetType = ZALVETIA.Machines.Shared.Maas.Model.Bet.BetType.Regular
        };

        // Missing milestone state and configuration maps are both replaced by empty dictionaries,
        // so both providers always get an input.
        target.MilestonesModel = _milestoneProvider.ConvertObject(new()
        {
            Milestones = source.Milestones ?? new Dictionary<string, MilestoneItem>(),
        });

        target.MilestonesConfigurationModel = _milestoneConfigurationProvider.ConvertObject(new()
        {
            MilestonesConfiguration = source.MilestonesConfiguration
                                      ?? new Dictionary<string, List<MilestoneConfigurationItem>>(),
        });

        // AverageBet is 0 when AvgBet is missing.
        target.AverageBet = source.AvgBet?.AvgBet ?? 0;
    }

    /// <summary>
    /// Makes one paytable entry per scatter icon, in list order, and items must be non-null. IconId
    /// 3 with Value 50 gives id 3, name "SCAT_3" and prizes [50].
    /// </summary>
    private List<Slot450PaytableItem> GetPayTableItems(List<Slot450MaasPayTableItem> items)
    {
        var payTableItems = new List<Slot450PaytableItem>();

        foreach (var item in items)
        {
            payTableItems.Add(new Slot450PaytableItem
            {
                id = item.IconId,
                name = string.Format(ScatTemplate, item.IconId),
                prizes = new List<double> { item.Value }
            });
        }

        return payTableItems;
    }
}
