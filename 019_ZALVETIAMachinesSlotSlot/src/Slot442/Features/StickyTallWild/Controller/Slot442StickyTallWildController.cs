/*
 * Plays the sticky tall wild feature: it finds wild icons in the current spin's view reels and
 * keeps one per reel. For each such reel it shows a tall wild control at that wild, then sets the
 * top row to the tall wild symbol and the other four rows to NoIcon. The per-reel animations run
 * in parallel with the feature sound and a fixed delay; then the holder is cleared and the stored
 * reel entities are dropped. The swap also rewrites the spin response's view reels, so later
 * readers see the tall wild instead of the original icons.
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
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.StickyTallWild.Ui;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Entities;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.Components;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using XLog;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.StickyTallWild.Controller;

public class Slot442StickyTallWildController : Slot442RandomFeatureCommonControllerBase
{
    /// <summary>
    /// The reel swap fires at 990, just before the 1000 total delay ends, so the icons change under
    /// the overlay before the holder is cleared.
    /// </summary>
    private const int WildReplaceDelay = 990;
    private const int TotalAnimationDelay = 1000;

    private readonly ISlotUiControlFactory _slotUiControlFactory;
    private readonly IResponseProvider<Slot442MaasSpinModel> _responseProvider;
    private readonly Slot442MainConfig _mainConfig;
    private readonly IFramePulse _framePulse;

    /// <summary>
    /// Maps a reel number to its five entities, top row first. It is filled while the feature
    /// starts and emptied at the end or in either catch.
    /// </summary>
    private Dictionary<int, List<Entity>> _wildEntitiesDict;

    protected override string SoundControlNodeId => "expand_wild_sound";

    public Slot442StickyTallWildController(IMultiReelEngine multiReelEngine,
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

        _wildEntitiesDict = new Dictionary<int, List<Entity>>();
    }

    public override async Task PlayFeatureAsync(CancellationToken token)
    {
        try
        {
            var stickyWildIndexes = _responseProvider.Current.ViewReels.Find(_mainConfig.Icons.WildIcons[0])
                .GroupBy(x => x.Reel)
                .Select(g => g.First()).ToList();
            
            if (!stickyWildIndexes.Any())
            {
                return;
            }

            var stickyAnimations = new List<AbstractIntervalAction>();
            foreach (var iconIndex in stickyWildIndexes)
            {
                var control = await
                    new DefaultUiControlProvider<Slot442StickyTallWildControl>(_slotUiControlFactory)
                        .CreateUiControlAsync(GetIconTopLeftPosition(iconIndex), token);

                StickyHolder.Value.AddChild(control);
                // Only the line of the kept wild is passed; the other wilds on that reel get no
                // control of their own.
                var showAnimation = new SeriesAction(
                    control.ShowAnimation(iconIndex.Line)
                );

                // Exactly rows 0 to 4 are fetched and later rewritten, so this code relies on five
                // rows per reel.
                var entity0 = GetReelEngine().GetForceStopedEntity(iconIndex.Reel, 0);
                var entity1 = GetReelEngine().GetForceStopedEntity(iconIndex.Reel, 1);
                var entity2 = GetReelEngine().GetForceStopedEntity(iconIndex.Reel, 2);
                var entity3 = GetReelEngine().GetForceStopedEntity(iconIndex.Reel, 3);
                var entity4 = GetReelEngine().GetForceStopedEntity(iconIndex.Reel, 4);
                _wildEntitiesDict.Add(iconIndex.Reel, new List<Entity> { entity0, entity1, entity2, entity3, entity4 });
                // The built action reads the dictionary only when it runs. That is why the entry
                // is added first and the dictionary is cleared only after all actions finish.
                var replaceIcons = ReplaceIconsOnReelAction(iconIndex.Reel);
                
                var replaceIconsAction = new SeriesAction(
                    new DelayAction(WildReplaceDelay),
                    replaceIcons
                );

                stickyAnimations.Add(new ParallelInterval(
                    showAnimation, replaceIconsAction
                ));
            }

            await _framePulse.StartActionAsync(
                new SeriesAction(
                    new ParallelInterval(
                        Utils.GetPlaySoundAnimation(FeatureSoundNode.Value!),
                        new ParallelInterval(stickyAnimations),
                        new DelayAction(TotalAnimationDelay)
                    ),
                    ClearHolder(),
                    new FuncIntervalAction(() => _wildEntitiesDict.Clear())
                ), token).WithCancellation(token);
        }
        catch (OperationCanceledException)
        {
            // The cleanup is started without the token so it still runs. The dictionary clear
            // comes after the replacement step because those actions look the reels up in the
            // dictionary when they run.
            await _framePulse.StartActionAsync(
                new SeriesAction(
                    new ParallelInterval(
                        ClearHolder(),
                        ReplaceAllIconsOnReelsAction()
                    ),
                    new FuncIntervalAction(() => _wildEntitiesDict.Clear())
                ));
        }
        catch (Exception e)
        {
            Log.Error("Error during full reel wilds feature", e);
            // Unlike the cancellation path, this cleanup is tied to the token.
            await _framePulse.StartActionAsync(
                new SeriesAction(
                    ClearHolder(),
                    new FuncIntervalAction(() => _wildEntitiesDict.Clear())
                ), token).WithCancellation(token);
        }
    }

    /// <summary>
    /// On cancellation, every reel registered so far is swapped at once. A reel that was already
    /// swapped is set to the same values again and ends in the same state.
    /// </summary>
    private AbstractIntervalAction ReplaceAllIconsOnReelsAction()
    {
        var actions = new List<AbstractIntervalAction>();
        foreach (var wildReelEntry in _wildEntitiesDict)
        {
            actions.Add(ReplaceIconsOnReelAction(wildReelEntry.Key));
        }

        return new ParallelInterval(actions);
    }

    private AbstractIntervalAction ReplaceIconsOnReelAction(int wildReel)
    {
        // This check runs when the action is built and turns an unregistered reel into a
        // zero-length action. The lambdas below look the reel up again when they run, so the
        // dictionary must still hold it then.
        if (!_wildEntitiesDict.ContainsKey(wildReel))
        {
            return new EmptyIntervalAction(0f);
        }
        
        return new ParallelInterval(
            new FuncIntervalAction(() =>
            {
                // Row 0 gets the tall wild symbol and rows 1 to 4 get NoIcon, so only the top cell
                // of the reel carries a symbol.
                _wildEntitiesDict[wildReel][0]
                    .Set<int>(GetReelEngine().EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex),
                        _mainConfig.Icons.TallWildSymbol);
            }),
            new FuncIntervalAction(() =>
            {
                _wildEntitiesDict[wildReel][1]
                    .Set<int>(GetReelEngine().EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex),
                        _mainConfig.Icons.NoIcon);
            }),
            new FuncIntervalAction(() =>
            {
                _wildEntitiesDict[wildReel][2]
                    .Set<int>(GetReelEngine().EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex),
                        _mainConfig.Icons.NoIcon);
            }),
            new FuncIntervalAction(() =>
            {
                _wildEntitiesDict[wildReel][3]
                    .Set<int>(GetReelEngine().EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex),
                        _mainConfig.Icons.NoIcon);
            }),
            new FuncIntervalAction(() =>
            {
                _wildEntitiesDict[wildReel][4]
                    .Set<int>(GetReelEngine().EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex),
                        _mainConfig.Icons.NoIcon);
            }),
            new FuncIntervalAction(() =>
            {
                // Keeps the spin response in step with the changed entities. This writes to
                // SpinResponseProvider, not to the Slot442 spin model read at the start.
                ChangeSpinResponseViewReelsForReel(wildReel);
            })
        );
    }

    private void ChangeSpinResponseViewReelsForReel(int wildReel)
    {
        // Indexed as [reel][row], with the same five rows as the entities.
        SpinResponseProvider.Current.ViewReels[wildReel][0] = _mainConfig.Icons.TallWildSymbol;
        SpinResponseProvider.Current.ViewReels[wildReel][1] = _mainConfig.Icons.NoIcon;
        SpinResponseProvider.Current.ViewReels[wildReel][2] = _mainConfig.Icons.NoIcon;
        SpinResponseProvider.Current.ViewReels[wildReel][3] = _mainConfig.Icons.NoIcon;
        SpinResponseProvider.Current.ViewReels[wildReel][4] = _mainConfig.Icons.NoIcon;
    }
    
    private static readonly Logger Log = LogManager.Default.GetLogger(nameof(Slot442StickyTallWildController));
}
