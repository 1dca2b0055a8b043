/*
 * Decides which frames to show and starts them. It reads frame data from the latest spin response,
 * or from the start-game response when that is missing, and picks either the frames for the
 * current bet or the free-spin frame updates. On a bet change it clears existing frames first,
 * then processes every frame concurrently, each by sticking it and then running its upgrade
 * flight.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Frames;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Processors;

public class Slot450StickyIconProcessor : ISlot450StickyIconProcessor
{
    private readonly IResponseProvider<Slot450MaasSpinModel> _responseProvider;
    private readonly IResponseProvider<Slot450MaasStartGameModel> _startGameResponseProvider;
    private readonly ISlot450StickyIconController _stickyIconController;
    private readonly GameFeatureManager _betManager;
    private readonly ISlot450StickyIconFlyProcessor _stickyIconFlyProcessor;

    public Slot450StickyIconProcessor(
        IResponseProvider<Slot450MaasSpinModel> responseProvider,
        IResponseProvider<Slot450MaasStartGameModel> startGameResponseProvider,
        ISlot450StickyIconController stickyIconController,
        GameFeatureManager betManager,
        ISlot450StickyIconFlyProcessor stickyIconFlyProcessor)
    {
        _responseProvider = responseProvider;
        _startGameResponseProvider = startGameResponseProvider;
        _stickyIconController = stickyIconController;
        _betManager = betManager;
        _stickyIconFlyProcessor = stickyIconFlyProcessor;
    }

    public Task ProcessStickyIconsAsync(
        CancellationToken token,
        bool isBetChanged = false,
        bool isFreeSpin = false)
    {
        // The start-game value is used when there is no current spin response or its field is
        // null, decided separately for each of the two fields.
        var framesByBet = _responseProvider.Current?.FramesByBetUpdate
                          ?? _startGameResponseProvider.Current?.FramesByBet;
        var framesFreeSpins = _responseProvider.Current?.FramesFreeSpins
                              ?? _startGameResponseProvider.Current?.FramesFreeSpins;

        // Bets match when they differ by less than 1, so a FeatureValue of 100 matches Bet 100 but
        // not 101; the FramesInfo of all matching entries are flattened into one list.
        var iconsInfo = !isFreeSpin
            ? framesByBet?
                .Where(x => Math.Abs(x.Bet - _betManager.FeatureValue) < 1)
                .SelectMany(x => x.FramesInfo)
                .ToList()
            : framesFreeSpins?.FramesUpdate?
                .ToList();

        // Clearing happens before the empty check, so a bet change with no frames still removes
        // the old ones.
        if (isBetChanged)
        {
            _stickyIconController.RemoveIcons();
        }

        if (iconsInfo is null || !iconsInfo.Any())
        {
            return Task.CompletedTask;
        }

        // All frame tasks are started before any is awaited, and the returned task faults if any
        // of them fails.
        var tasks = new List<Task>();
        foreach (var icon in iconsInfo)
        {
            tasks.Add(ProcessIconInfoAsync(icon, isBetChanged, token));
        }

        return Task.WhenAll(tasks);
    }

    private async Task ProcessIconInfoAsync(Slot450FrameInfoModel icon, bool isBetChanged, CancellationToken token)
    {
        await _stickyIconController.StickFrameAsync(icon, token);
        await _stickyIconFlyProcessor.ProcessStickyIconFlyAsync(icon, isBetChanged, token);
    }
}
