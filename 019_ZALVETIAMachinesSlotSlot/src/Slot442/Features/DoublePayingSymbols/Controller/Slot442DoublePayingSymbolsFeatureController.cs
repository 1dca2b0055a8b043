/*
 * Shows an overlay control on every reel position holding the spin's double-pay symbol and plays
 * their show animations with a sound. Controls go into the inherited sticky holder and are tracked
 * in UiControlsDict by icon index, which Cleanup later empties together with the holder. A
 * cancelled run leaves the overlays on screen in their static state, while any other failure is
 * logged and clears them.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.DoublePayingSymbols.Controller
{
    using Actions;
    using Api.Dto.Spin;
    using ZALVETIA.Machines.Core;
    using ZALVETIA.Machines.Core.BaseGame;
    using ZALVETIA.Machines.Core.ReelNetAPI;
    using ZALVETIA.Machines.Shared;
    using ZALVETIA.Machines.Shared.Maas.Providers;
    using ZALVETIA.Machines.Shared.Slot.MultiEngine;
    using ZALVETIA.Machines.Slot.Scene;
    using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Common;
    using ZALVETIA.Machines.Slot.Slot.Slot442.Features.DoublePayingSymbols.Ui;
    using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Ext;
    using Slots.Common.Helpers;
    using Slots.Common.Machines.Resources;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using XLog;

    public class Slot442DoublePayingSymbolsFeatureController : Slot442RandomFeatureCommonControllerBase
    {
        /// <summary>
        /// Minimum length in milliseconds of the main action; it runs in parallel with the show
        /// animations, so the whole action lasts at least this long.
        /// </summary>
        private const int TotalAnimationDelay = 1000;
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(Slot442DoublePayingSymbolsFeatureController));

        public readonly Dictionary<IconIndex, Slot442DoublePayingSymbolControl> UiControlsDict;
        private readonly ISlotUiControlFactory _slotUiControlFactory;
        private readonly IResponseProvider<Slot442MaasSpinModel> _responseProvider;
        private readonly IFramePulse _framePulse;

        protected override string SoundControlNodeId => "icon_doubled_sound";

        public Slot442DoublePayingSymbolsFeatureController(IMultiReelEngine multiReelEngine, ISlotSceneProvider slotSceneProvider, IResponseProvider<SpinResponse> spinResponseProvider,
            ISlotUiControlFactory slotUiControlFactory, IResponseProvider<Slot442MaasSpinModel> responseProvider, IFramePulse framePulse) : base(multiReelEngine, slotSceneProvider, spinResponseProvider)
        {
            _slotUiControlFactory = slotUiControlFactory;
            _responseProvider = responseProvider;
            _framePulse = framePulse;
            UiControlsDict = new Dictionary<IconIndex, Slot442DoublePayingSymbolControl>();
        }

        public override async Task PlayFeatureAsync(CancellationToken token)
        {
            try
            {
                // Positions come from the Slot442MaasSpinModel response's view reels, not from the
                // SpinResponse provider held by the base class.
                var atPositions = _responseProvider.Current.ViewReels.Find(_responseProvider.Current.DoublePaySymbolId);
                if (!atPositions.Any())
                {
                    return;
                }

                var stickyAnimations = new List<AbstractIntervalAction>();
                foreach (IconIndex iconIndex in atPositions)
                {
                    // Controls are created one at a time; if creation is cancelled, the ones
                    // already added stay and are set to static by the cancellation handler.
                    var stickyController = await new DefaultUiControlProvider<Slot442DoublePayingSymbolControl>(_slotUiControlFactory)
                        .CreateUiControlAsync(GetIconTopLeftPosition(iconIndex), token);
                    StickyHolder.Value.AddChild(stickyController);

                    SeriesAction stickyAnimation = new SeriesAction(stickyController.ShowAction());

                    // Dictionary.Add throws on a duplicate key, so running again over the same
                    // positions without Cleanup goes to the general catch, which logs and clears
                    // everything.
                    UiControlsDict.Add(iconIndex, stickyController);
                    stickyAnimations.Add(stickyAnimation);
                }

                await _framePulse.StartActionAsync(new ParallelInterval(
                    Utils.GetPlaySoundAnimation(FeatureSoundNode.Value),
                    new ParallelInterval(stickyAnimations),
                    new DelayAction(TotalAnimationDelay)), token)
                    .WithCancellation(token);
            }
            catch (OperationCanceledException)
            {
                // Started without the cancelled token so the overlays can settle into static
                // state; they are not removed, so Cleanup is still needed afterwards.
                await _framePulse.StartActionAsync(new SeriesAction(
                        new ParallelInterval(
                            MoveToStaticState())));
            }
            catch (Exception e)
            {
                Log.Error("Error during double paying symbols feature", e);
                await _framePulse.StartActionAsync(Cleanup());
            }
        }

        /// <summary>
        /// Clears the holder and then the dictionary, both when the returned action runs rather
        /// than when it is built.
        /// </summary>
        public AbstractIntervalAction Cleanup()
        {
            return new SeriesAction(
                ClearHolder(),
                new FuncIntervalAction(() =>
                {
                    UiControlsDict.Clear();
                })
            );
        }

        public Task CleanupAsync(CancellationToken token)
        {
            try
            {
                // Only exceptions thrown while starting are caught here; a fault inside the
                // returned task reaches the awaiting caller.
                return _framePulse.StartActionSafeAsync(Cleanup(), token).WithCancellation(token);
            }
            catch (Exception e)
            {
                Log.Error("Error while cleaning double paying symbols", e);
                return Task.CompletedTask;
            }
        }

        private AbstractIntervalAction MoveToStaticState()
        {
            var actions = new List<AbstractIntervalAction>();
            foreach (var kvp in UiControlsDict)
            {
                // Each control's static event is posted when its action runs; the set of controls
                // is taken from the dictionary at call time.
                actions.Add(new FuncIntervalAction(() => kvp.Value.StaticAction()));
            }

            return new ParallelInterval(actions);
        }
    }
}
