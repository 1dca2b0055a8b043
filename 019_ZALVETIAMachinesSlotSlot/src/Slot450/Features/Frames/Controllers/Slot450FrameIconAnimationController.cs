/*
 * Animates the frame icons on the current spin's view reels. It sticks a frame control at each
 * matching position and gathers their animations, an optional sound and a fixed delay into one
 * parallel group, then runs the group and removes the sticky icons. Each control's Default action
 * is kept in _clearActions so the frames can be reset if the run is cancelled; that list is
 * emptied in finally on every call, including the early return.
 */
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.UI;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using Core.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.StagesBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Controllers;

public class Slot450FrameIconAnimationController
{
    private readonly Slot450IconsConfig _iconsConfig;
    private readonly IResponseProvider<Slot450MaasSpinModel> _spinResponseProvider;
    private readonly IFramePulse _framePulse;
    private readonly IMultiReelEngine _reelEngines;
    private readonly Slot450MainConfig _config;
    private readonly IStickyIconController _stickyIconController;
    private readonly IStageHolder _stageHolder;
    private readonly List<AbstractIntervalAction> _clearActions = new List<AbstractIntervalAction>();


    public Slot450FrameIconAnimationController(
        Slot450IconsConfig iconsConfig,
        IResponseProvider<Slot450MaasSpinModel> spinResponseProvider,
        IFramePulse framePulse,
        IMultiReelEngine reelEngines,
        Slot450MainConfig config,
        IStickyIconController stickyIconController,
        IStageHolder stageHolder)
    {
        _iconsConfig = iconsConfig;
        _spinResponseProvider = spinResponseProvider;
        _framePulse = framePulse;
        _reelEngines = reelEngines;
        _config = config;
        _stickyIconController = stickyIconController;
        _stageHolder = stageHolder;
    }

    public async Task PlayIconsAnimationAsync(CancellationToken token)
    {
        try
        {
            // If ViewReels is null the whole chain yields null, which the IsNullOrEmpty check
            // below treats the same as no icons.
            var iconsToAnimate = _spinResponseProvider.Current.ViewReels
                ?.Find(_iconsConfig.FrameIconId)
                .ToList();

            var actions = new List<AbstractIntervalAction>();

            if (iconsToAnimate.IsNullOrEmpty())
            {
                return;
            }

            // One sound serves the whole group: the first icon whose drawable has a sound.
            var iconSound = GetSound(iconsToAnimate);
            if (iconSound is not null)
            {
                // The play action sits inside the parallel group, so it starts together with the
                // icon animations.
                actions.Add(new PlaySoundAction(iconSound));
            }


            foreach (var icon in iconsToAnimate)
            {
                // Reel is used as X and Line as Y of the grid point.
                var upgradeCoinUiControl = await _stickyIconController.StickAsync<Slot450FrameIconUiControl>(
                    string.Empty,
                    new Point(icon.Reel, icon.Line),
                    token);

                actions.Add(new SeriesAction(upgradeCoinUiControl.Anim()));
                // Default actions run only on the cancellation path; on normal completion they are
                // discarded in finally.
                _clearActions.Add(upgradeCoinUiControl.Default());
            }

            // The delay fixes the length of the parallel group; the stop-sound call waits the same
            // configured duration.
            actions.Add(new DelayAction(_config.FramesConfig.FrameIconAnimationDuration));

            if (iconSound is not null)
            {
                actions.Add(new SeriesAction(
                    new DelayAction(_config.FramesConfig.FrameIconAnimationDuration),
                    new StopSoundAction(iconSound)));
            }

            await _framePulse.StartActionSafeAsync(new ParallelInterval(actions), token)
                .WithCancellation(token);

            // Reached only when the group finishes without cancellation.
            _stickyIconController.RemoveIcons();
        }
        catch (OperationCanceledException)
        {
            // The reset group runs under the current stage's token rather than the caller's, which
            // would stop it at once if it is the token that was cancelled. Exception types other
            // than cancellation are not caught and pass through after finally.
            var cancellationToken = _stageHolder.CurrentStage.StageCancellationToken;

            await _framePulse.StartActionSafeAsync(new ParallelInterval(_clearActions), cancellationToken)
                .WithCancellation(cancellationToken);
        }
        finally
        {
            _clearActions.Clear();
        }
    }

    private SoundPlayerNode? GetSound(List<IconIndex> iconsToAnimate)
    {
        // Sounds come from the regular engine's icon model. A missing sound, or a root that is not
        // a SoundPlayerNode, maps to null, and the result is null when no icon has a sound.
        return iconsToAnimate
            .Select(icon => _reelEngines.ReelEngines[_config.ParamsConfig.RegularEngineIndex].IconModel.GetIconSound(
                icon.DrawableIndex)?.Root as SoundPlayerNode)
            .FirstOrDefault(sound => sound != null);
    }
}
