/*
 * Shows a frame upgrade moving to its target cell and leaves the upgraded frame there. Unless the
 * bet changed, it sticks an upgrade control at the frame's position and runs a series of appear,
 * move, upgrade and hide actions. It then clears the sticky icons and, if no higher upgrade
 * follows, sticks a static frame at the upgrade through the Slot450 sticky controller. Fast spin
 * keeps the same steps but swaps in Static, Empty and a zero-length move.
 */
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.UI;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Frames;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Ext.Actions.Move;
using Evtero.Scene.V3;
using static Evtero.Utils.Tweeners;
using Slots.Common.Helpers;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Processors;

public class Slot450StickyIconFlyProcessor : ISlot450StickyIconFlyProcessor
{
    private readonly IStickyIconController _stickyIconController;
    private readonly IFramePulse _framePulse;
    private readonly IRhombusReelEngine _reelEngine;
    private readonly ISlot450StickyIconController _slot450StickyIconController;
    private readonly Slot450FramesConfig _framesConfig;
    private readonly ICondition _isFastSpin;

    public Slot450StickyIconFlyProcessor(
        IStickyIconController stickyIconController,
        IFramePulse framePulse,
        IRhombusReelEngine reelEngine,
        ISlot450StickyIconController slot450StickyIconController,
        Slot450FramesConfig framesConfig,
        IConditionProvider conditionProvider)
    {
        _stickyIconController = stickyIconController;
        _framePulse = framePulse;
        _reelEngine = reelEngine;
        _slot450StickyIconController = slot450StickyIconController;
        _framesConfig = framesConfig;
        _isFastSpin = conditionProvider.GetCondition<ICondition>("IsFastSpinEnabled");
    }

    public async Task ProcessStickyIconFlyAsync(
        Slot450FrameInfoModel icon,
        bool isBetChanged,
        CancellationToken token)
    {
        // Without upgrade data, nothing is shown and no icons are removed.
        if (icon.Upgrades == null) return;

        // On a bet change the flight is skipped, but the icons are still cleared and the upgraded
        // frame is still stuck.
        if (!isBetChanged)
        {
            var frame = await _stickyIconController.StickAsync<Slot450FrameUpgradeUiControl>(string.Empty, icon.Position, token);

            SeriesAction? action = new(
                _isFastSpin.IsSatisfied()
                    ? frame.Static()
                    : frame.Show(),
                MoveToPositionAction(frame, icon.Upgrades.Position, _framesConfig.FrameTravelDuration),
                _isFastSpin.IsSatisfied() ? frame.Empty() : frame.Upgrade(),
                frame.Hide());
            await _framePulse.StartActionAsync(action, token).WithCancellation(token);
        }

        // Clears icons through the same controller that stuck the flying control, on both paths.
        _stickyIconController.RemoveIcons();

        // When higher upgrades follow, nothing is stuck at the target here.
        if (icon.Upgrades.HasHigherUpgrades)
        {
            return;
        }

        await _slot450StickyIconController.StickFrameAsync(icon.Upgrades, token).WithCancellation(token);
    }


    private AbstractIntervalAction MoveToPositionAction(Slot450FrameUpgradeUiControl frame, Point position, int duration)
    {
        // The grid point is turned into a position on the reels before the move. Under fast spin
        // the duration is 0, otherwise it is the configured FrameTravelDuration, with linear
        // position interpolation and quadratic ease-in timing.
        var destinationPosition = _reelEngine.GetIconPositionOnReels(position);
        return new MoveToPosition(frame, destinationPosition, _isFastSpin.IsSatisfied() ? 0 : duration)
            .WithInterpolateFunction(Vector2D.LinearInterpolation)
            .WithTimeFunction(Quad.EaseInOnUnitIntervalDelegate);
    }
}
