/*
 * Finds every low icon on the current spin's visible reels, puts an overlay control over each one
 * and swaps the reel icon to the response's replacement id after a delay. Each position gets one
 * overlay-show action and one delayed replace action, and the two run side by side. All positions
 * then run in parallel with the feature sound and a fixed delay, after which the overlays are
 * cleared and TargetEntitiesDict is emptied. On cancellation the overlays are cleared while
 * ReplaceAllIconsOnReelsAction runs, and on any other exception only the overlays and the
 * dictionary are cleared. TargetEntitiesDict is shared with the base class and is emptied on every
 * path that fills it, because Dictionary.Add throws when a position key is already present.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.LowIconReplacement.Controller
{
    #region using directives
    
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ZALVETIA.Machines.Core.BaseGame;
    using ZALVETIA.Machines.Core.ReelNetAPI;
    using ZALVETIA.Machines.Shared.Maas.Providers;
    using ZALVETIA.Machines.Shared.Slot.MultiEngine;
    using ZALVETIA.Machines.Slot.Actions;
    using ZALVETIA.Machines.Slot.Scene;
    
    using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
    using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
    using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Common;
    using ZALVETIA.Machines.Slot.Slot.Slot442.Features.LowIconReplacement.Ui;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Entities;
    using Evtero.Ext;
    using Slots.Common.Helpers;
    using Slots.Common.Machines.Resources;
    using Slots.Common.Screen;

    #endregion

    /// <inheritdoc />
    public class Slot442LowIconReplacementFeatureController : Slot442RandomFeatureCommonControllerBase
    {
        /// <summary>
        /// Sets a minimum length for the main parallel stage: it runs next to the sound and all
        /// overlay animations, so that stage lasts at least this long even when those animations
        /// are shorter.
        /// </summary>
        private const int TotalAnimationDelay = 1000;

        /// <summary>
        /// Both this delay and the overlay show start together inside one parallel interval, so
        /// each reel icon is swapped this long after its overlay begins to appear.
        /// </summary>
        private const int IconReplaceDelay = 900;

        private readonly ISlotUiControlFactory _slotUiControlFactory;
        private readonly IResponseProvider<Slot442MaasSpinModel> _responseProvider;
        private readonly Slot442MainConfig _mainConfig;
        private readonly IFramePulse _framePulse;

        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(nameof(Slot442LowIconReplacementFeatureController));
        
        /// <inheritdoc />
        protected override string SoundControlNodeId => "icon_replacement_sound";

        /// <summary>
        /// Initializes a new instance of the <see cref="Slot442LowIconReplacementFeatureController"/> class.
        /// </summary>
        public Slot442LowIconReplacementFeatureController(
            IMultiReelEngine multiReelEngine,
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

        /// <inheritdoc />
        public override async Task PlayFeatureAsync(CancellationToken token)
        {
            try
            {
                // Positions of all low icons in the current response's view reels; when there are
                // none, the method returns before any sound, overlay or dictionary change.
                var lowIconPositions = _responseProvider.Current.ViewReels.Find(_mainConfig.Icons.LowIcons);
                if (!lowIconPositions.Any())
                {
                    return;
                }

                var stickyAnimations = new List<AbstractIntervalAction>();

                foreach (var position in lowIconPositions)
                {
                    // A new overlay is created for each position, placed at the icon's top-left
                    // corner and parented to StickyHolder, which every exit path empties through
                    // ClearHolder.
                    var stickyControl = await new DefaultUiControlProvider<Slot442StickyLowIconReplacementControl>(_slotUiControlFactory)
                        .CreateUiControlAsync(GetIconTopLeftPosition(position), token);

                    StickyHolder.Value.AddChild(stickyControl);

                    var iconStickerAnimations = new SeriesAction(
                        stickyControl.ShowAction(_responseProvider.Current.LowToHighIconReplacementId)
                    );

                    // The force-stopped entity for this reel and line is recorded before its
                    // replace action is built; Add throws if the same position is added twice or
                    // if an earlier run left the dictionary filled.
                    var entity = GetReelEngine().GetForceStopedEntity(position.Reel, position.Line);
                    TargetEntitiesDict.Add(position, entity);

                    var iconReplacementAnimation = ReplaceIconOnReelAction(position, entity, _responseProvider.Current.LowToHighIconReplacementId);

                    var reelsAnimations = new SeriesAction(
                        new DelayAction(IconReplaceDelay),
                        iconReplacementAnimation);

                    // Pairs the overlay show and the delayed reel swap for one position; all pairs
                    // are later combined into a single ParallelInterval so every position animates
                    // at the same time.
                    stickyAnimations.Add(new ParallelInterval(iconStickerAnimations, reelsAnimations));
                }

                // Order of the sequence: the sound, all position animations and the fixed delay in
                // parallel; then ClearHolder; then the dictionary is emptied. Cancelling the token
                // is handled by the OperationCanceledException branch below.
                await _framePulse.StartActionAsync(new SeriesAction(
                    new ParallelInterval(
                        ZALVETIA.Machines.Shared.Utils.GetPlaySoundAnimation(FeatureSoundNode.Value),
                        new ParallelInterval(stickyAnimations),
                        new DelayAction(TotalAnimationDelay)
                    ),
                    ClearHolder(),
                    new FuncIntervalAction(() =>
                    {
                        TargetEntitiesDict.Clear();
                    }, true))
                , token)
                .WithCancellation(token);
            }
            catch (OperationCanceledException)
            {
                    // Runs with CancellationToken.None because the feature token is already
                    // cancelled at this point. It clears the overlays and runs
                    // ReplaceAllIconsOnReelsAction with the replacement id in parallel, then
                    // empties the dictionary.
                    await _framePulse.StartActionAsync(new SeriesAction(
                        new ParallelInterval(
                            ClearHolder(),
                            ReplaceAllIconsOnReelsAction(_responseProvider.Current.LowToHighIconReplacementId)),
                        new FuncIntervalAction(() =>
                        {
                            TargetEntitiesDict.Clear();
                        }, true))
                        , CancellationToken.None);
                }
            catch (Exception ex)
            {
                // Any other failure is logged, and then only the overlays and the dictionary are
                // cleared; unlike the cancel path, no replace action is run on the reels.
                Log.Error("Error during low icon replacement feature", ex);
                await _framePulse.StartActionAsync(new SeriesAction(
                        ClearHolder(),
                        new FuncIntervalAction(() =>
                        {
                            TargetEntitiesDict.Clear();
                        }, true))
                    , CancellationToken.None);
            }
        }
    }
}
