/*
 * Sticks icons onto the reels at every position reported by the sticky icons provider. All
 * positions are processed concurrently, and the returned task completes when every one finishes. A
 * position is skipped if the controller already reports an icon there. Otherwise a sticky icon is
 * created for that icon id. If the id maps to a scatter state in config, the icon gets that state,
 * animated unless this is a recovery.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.StickyIcons;

public class Slot455StickyIconsProcessor : ISlot455StickyIconProcessor
{
    private readonly ISlot455StickyIconsProvider _stickyIconsProvider;
    private readonly IStickyIconController _stickyIconController;
    private readonly Slot455StickyIconConfig _stickyIconConfig;

    public Slot455StickyIconsProcessor(ISlot455StickyIconsProvider stickyIconsProvider,
        IStickyIconController stickyIconController, Slot455StickyIconConfig stickyIconConfig)
    {
        _stickyIconsProvider = stickyIconsProvider;
        _stickyIconController = stickyIconController;
        _stickyIconConfig = stickyIconConfig;
    }

    public Task ProcessStickyIconsAsync(bool isRecovery, CancellationToken token)
    {
        if (token.IsCancellationRequested)
        {
            return Task.CompletedTask;
        }

        IList<IconIndex> stickyIcons = _stickyIconsProvider.GetStickyIcons();
        var tasks = new List<Task>();
        foreach (IconIndex icon in stickyIcons)
        {
            // Each entry is re-read through GetStickyIcon, so the icon id comes from the current
            // view reels at that reel and line.
            IconIndex stickyIcon = _stickyIconsProvider.GetStickyIcon(icon.Reel, icon.Line);
            tasks.Add(ProcessIconInfoAsync(stickyIcon, isRecovery, token));
        }

        return Task.WhenAll(tasks);
    }

    private async Task ProcessIconInfoAsync(IconIndex icon, bool isRecovery, CancellationToken token)
    {
        if (token.IsCancellationRequested)
        {
            return;
        }
        
        int iconId = icon.DrawableIndex;
        var position = icon.AsPoint();

        // A position for which the controller reports an existing icon is skipped before any new
        // icon is created.
        if (_stickyIconController.IsExists(position))
        {
            return;
        }

        var stickingIcon =
            await _stickyIconController.StickAsync<Slot455StickyIcon>(iconId.ToString(), position, token);
        if (stickingIcon == null || token.IsCancellationRequested)
        {
            return;
        }

        // Ids without a config entry still get stuck, but IconId is not assigned and no scatter
        // state is set.
        if (_stickyIconConfig.ScatterIdToState.TryGetValue(iconId, out var state))
        {
            stickingIcon.IconId = iconId;
            stickingIcon.SetScatterState(state, !isRecovery);
        }
    }
}
