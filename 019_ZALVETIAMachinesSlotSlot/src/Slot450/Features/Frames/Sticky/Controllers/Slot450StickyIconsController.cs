/*
 * Puts a Slot450FrameUiControl at a frame's position, creating one through the shared sticky icon
 * controller when none exists there and reusing the existing one otherwise. It then applies the
 * frame level through Static, or through Upgrade for initial free-spin frames. The removal calls
 * are passed straight through.
 */
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.UI;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Frames;
using Evtero;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Controllers;

public class Slot450StickyIconsController : ISlot450StickyIconController
{

    private readonly IStickyIconController _stickyIconController;

    public Slot450StickyIconsController(IStickyIconController stickyIconController)
    {
        _stickyIconController = stickyIconController;
    }
    public async Task StickFrameAsync(ISlot450FrameInfoModel icon, CancellationToken token)
    {
        // Only the first branch awaits creation; the second uses the frame already at that
        // position, so calling again for the same position just updates its level.
        if (!_stickyIconController.IsExists(icon.Position))
        {
            var frame = await _stickyIconController.StickAsync<Slot450FrameUiControl>(string.Empty, icon.Position, token);
            frame.Static(icon.Level);
        }
        else
        {
            var frame = _stickyIconController.GetIcon<Slot450FrameUiControl>(icon.Position);
            frame.Static(icon.Level);
        }
    }

    public async Task StickInitialFrameFreeSpinAsync(ISlot450FrameInfoModel icon, CancellationToken token)
    {
        if (!_stickyIconController.IsExists(icon.Position))
        {
            var frame = await _stickyIconController.StickAsync<Slot450FrameUiControl>(string.Empty, icon.Position, token);
            frame.Upgrade(icon.Level);
        }
        else
        {
            var frame = _stickyIconController.GetIcon<Slot450FrameUiControl>(icon.Position);
            frame.Upgrade(icon.Level);
        }
    }

    public void RemoveIcons() => _stickyIconController.RemoveIcons();

    public void RemoveIconsByPositions(List<Point> positions)
    {
        // An empty list removes nothing; positions are removed one at a time in list order.
        foreach (var position in positions)
        {
            _stickyIconController.RemoveIcon(position);
        }
    }
}
