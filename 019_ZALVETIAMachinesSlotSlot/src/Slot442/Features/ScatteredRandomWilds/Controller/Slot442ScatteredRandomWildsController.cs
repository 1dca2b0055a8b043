/*
 * Plays the scattered random wilds feature for each position the spin response marks as a wild.
 * For each one it creates an add-wild UI control on the sticky holder, records the reel entity at
 * that cell, and schedules a swap to the first configured wild icon. All per-cell animations run
 * in parallel with the feature sound and a fixed delay. After that the holder is cleared and the
 * recorded entities are dropped. On cancellation the holder is cleared alongside
 * ReplaceAllIconsOnReelsAction with the first wild icon. On any other error the failure is logged
 * and only the holder and entities are reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Common;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.ScatteredRandomWilds.Ui;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Entities;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using XLog;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.ScatteredRandomWilds.Controller;

public class Slot442ScatteredRandomWildsController : Slot442RandomFeatureCommonControllerBase
{
    /// <summary>
    /// The swap fires at 2300, just before the control's 2333 show animation ends, so the wild icon
    /// is already on the reel when the overlay finishes.
    /// </summary>
    private const int WildReplaceDelay = 2300;
    /// <summary>
    /// This matches the control's own show delay, so the combined step lasts at least this long
    /// even if the other actions end sooner.
    /// </summary>
    private const int TotalAnimationDelay = 2333;

    private readonly ISlotUiControlFactory _slotUiControlFactory;
    private readonly IResponseProvider<Slot442MaasSpinModel> _responseProvider;
    private readonly IFramePulse _framePulse;
    private readonly Slot442MainConfig _mainConfig;

    protected override string SoundControlNodeId => "add_wild_sound";

    public Slot442ScatteredRandomWildsController(IMultiReelEngine multiReelEngine,
        ISlotSceneProvider slotSceneProvider,
        IResponseProvider<SpinResponse> spinResponseProvider,
        ISlotUiControlFactory slotUiControlFactory,
        IResponseProvider<Slot442MaasSpinModel> responseProvider,
        Slot442MainConfig mainConfig,
        IFramePulse framePulse) : base(multiReelEngine, slotSceneProvider, spinResponseProvider)
    {
        _slotUiControlFactory = slotUiControlFactory;
        _responseProvider = responseProvider;
        _mainConfig = mainConfig;
        _framePulse = framePulse;
    }

    public override async Task PlayFeatureAsync(CancellationToken token)
    {
        try
        {
            var wildIndices = _responseProvider.Current.ScatteredRandomWilds.Replacements;
            // With no wilds, no controls, sound or delay are started.
            if (!wildIndices.Any())
            {
                return;
            }

            var stickyAnimations = new List<AbstractIntervalAction>();
            foreach (var iconIndex in wildIndices)
            {
                // Controls are created one after another, each awaited, and all are attached
                // before any animation starts.
                var control = await
                    new DefaultUiControlProvider<Slot442ScatteredRandomWildsControl>(_slotUiControlFactory)
                        .CreateUiControlAsync(GetIconTopLeftPosition(iconIndex), token);

                StickyHolder.Value.AddChild(control);
                var showAnimation = new SeriesAction(
                    control.PlayAction()
                );

                var entity = GetReelEngine().GetForceStopedEntity(iconIndex.Reel, iconIndex.Line);
                // The entity is registered in the shared TargetEntitiesDict, which is cleared only
                // after the whole sequence or one of the cleanups has run.
                TargetEntitiesDict.Add(iconIndex, entity);
                var replaceIcon = ReplaceIconOnReelAction(iconIndex, entity, _mainConfig.Icons.WildIcons[0]);

                var replaceIconAction = new SeriesAction(
                    new DelayAction(WildReplaceDelay),
                    replaceIcon
                );

                stickyAnimations.Add(new ParallelInterval(
                    showAnimation, replaceIconAction
                ));
            }

            // Clearing the holder and the dictionary comes last in the series, after every
            // replacement has run.
            await _framePulse.StartActionAsync(
                    new SeriesAction(
                        new ParallelInterval(
                            Utils.GetPlaySoundAnimation(FeatureSoundNode.Value!),
                            new ParallelInterval(stickyAnimations),
                            new DelayAction(TotalAnimationDelay)
                        ),
                        ClearHolder(),
                        new FuncIntervalAction(() => TargetEntitiesDict.Clear())
                    ),
                    token)
                .WithCancellation(token);
        }
        catch (OperationCanceledException)
        {
            // This cleanup is started without the token, so it still runs after cancellation
            // instead of being cancelled itself.
            await _framePulse.StartActionAsync(
                new SeriesAction(
                    new ParallelInterval(
                        ClearHolder(),
                        ReplaceAllIconsOnReelsAction(_mainConfig.Icons.WildIcons[0])
                    ),
                    new FuncIntervalAction(() => TargetEntitiesDict.Clear())
                ));
        }
        catch (Exception e)
        {
            Log.Error("Error during scattered random wilds feature", e);
            // Only the holder and the dictionary are reset here; no icons are swapped.
            await _framePulse.StartActionAsync(
                new SeriesAction(
                    ClearHolder(),
                    new FuncIntervalAction(() => TargetEntitiesDict.Clear())
                ));
        }
    }
    
    private static readonly Logger Log = LogManager.Default.GetLogger(nameof(Slot442ScatteredRandomWildsController));
}
