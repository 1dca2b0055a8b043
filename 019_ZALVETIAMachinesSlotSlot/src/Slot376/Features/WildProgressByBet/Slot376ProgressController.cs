/*
 * Drives a per-bet progress meter for this slot. A model keyed by bet value holds each bet's
 * progress, sticky indexes and completion state, and the controller pushes that state to the
 * progress panel and to the reel-side progress controller. UpdateModel fills the model from the
 * bet data provider, and SetBetStateAsync selects the bet that every later query uses.
 * UpdateStateAsync refreshes the view after a spin. When the current bet's meter is completed,
 * TriggerWildsAsync plays the sticky wild animation and rewrites the view reels, and
 * ResetProgressAsync then clears that bet's entry and returns the footer to idle.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.BuyBonus.Button;
using ZALVETIA.Machines.Shared.Slot.BuyBonus.Module;
using ZALVETIA.Machines.Shared.Slot.Events;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Shared.Slot.Progress;
using ZALVETIA.Machines.Shared.Slot.ReelEngineTools;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot309;
using ZALVETIA.Machines.Slot.Slot.Slot309.Progress;
using ZALVETIA.Machines.Slot.Slot.Slot343.Progress;
using ZALVETIA.Machines.Slot.Slot.Slot261.SpinProgress;
using ZALVETIA.Machines.Slot.Slot.Slot376.Features.ViewReels;
using ZALVETIA.Machines.Slot.Slot.Slot376.Model;
using ZALVETIA.Machines.Slot.Slot.Slot376.Model.MysteryReplacement;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using Slots.Common;
using Slots.Common.FeatureChecker;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet
{
    public class Slot376ProgressController : ISlot376SpinProgressController, 
        IListener<SlotEvents.ProgressBarSelectionPopupClosed>
    {
        /// <summary>
        /// Bet value used as the key for every model lookup. Only SetBetStateAsync changes it, so
        /// it must be set before state updates, wild triggers or resets can act on the intended
        /// bet.
        /// </summary>
        private double _currentBetValue;
        private readonly ISlot376SpinProgressPanelController _panelController;
        private readonly IProgressBarSizeCalculator _progressBarSizeCalculator;
        private readonly IProgressByBetDataProvider _progressByBetDataProvider;
        private readonly Slot309IconsSubstituter _substituter;
        private readonly ISlot376StickyWildController _tallStickyIconsController;
        private readonly Slot343SpinProgressModel _model;
        private readonly Slot309SpinReelProgressController _spinReelProgressController;
        private readonly Slot309ProgressIconsProvider _progressIconsProvider;
        private readonly ISpinStopFooter _footer;
        
        private readonly IResponseProvider<Slot376MaasSpinModel> _spinResponseProvider;
        private readonly ISlot376ViewReelsModifier _viewReelsModifier;
        private readonly IBuyBonusButtonVisibilityController _buyBonusButtonController;
        private readonly IFeaturesChecker _featuresChecker;
        private readonly IReelsLinesObject _linesRenderer;
        private readonly ReelEngineOverlappingIconsController _overlappingController;
        private readonly ICurrentSlotIdStorage _currentSlotIdStorage;
        private readonly SlotBuyBonusFeatureTypeHolder _bonusFeatureTypeHolder;

        public Slot376ProgressController(ISlot376SpinProgressPanelController panelController, IProgressBarSizeCalculator progressBarSizeCalculator, IProgressByBetDataProvider progressByBetDataProvider, Slot309IconsSubstituter substituter, ISlot376StickyWildController tallStickyIconsController, IProgressModelSizeProvider modelSizeProvider, Slot376SpinReelProgressController spinReelProgressController, Slot309ProgressIconsProvider progressIconsProvider, ISpinStopFooter footer, IResponseProvider<Slot376MaasSpinModel> spinResponseProvider, ISlot376ViewReelsModifier viewReelsModifier, IBuyBonusButtonVisibilityController buyBonusButtonController, IFeaturesChecker featuresChecker, IReelsLinesObject linesRenderer, ReelEngineOverlappingIconsController overlappingController, ICurrentSlotIdStorage currentSlotIdStorage, SlotBuyBonusFeatureTypeHolder bonusFeatureTypeHolder)
        {
            _panelController = panelController;
            _progressBarSizeCalculator = progressBarSizeCalculator;
            _progressByBetDataProvider = progressByBetDataProvider;
            _substituter = substituter;
            _tallStickyIconsController = tallStickyIconsController;
            _spinReelProgressController = spinReelProgressController;
            _progressIconsProvider = progressIconsProvider;
            _footer = footer;
            _spinResponseProvider = spinResponseProvider;
            _viewReelsModifier = viewReelsModifier;
            _buyBonusButtonController = buyBonusButtonController;
            _featuresChecker = featuresChecker;
            _linesRenderer = linesRenderer;
            _overlappingController = overlappingController;
            _currentSlotIdStorage = currentSlotIdStorage;
            _bonusFeatureTypeHolder = bonusFeatureTypeHolder;
            // The model is built here from the provider's size rather than injected, so each
            // controller instance owns its own per-bet progress store.
            _model = new Slot343SpinProgressModel(modelSizeProvider.Size());
        }

        public void Handle (SlotEvents.ProgressBarSelectionPopupClosed message)
        {
            // Closing the selection popup sends every progress node back to its default state.
            _panelController.ResetProgressSize();
        }

        public Task ChangeProgressBarSizeAsync(int size, CancellationToken token)
        {
            return _panelController.ChangeProgressBarSize(size, token);
        }

        public void SetEnabled(bool isEnabled)
        {
            _panelController.SetEnabled(isEnabled);
            _spinReelProgressController.SetEnabled(isEnabled);
        }

        public Task SetBetStateAsync(double betValue, CancellationToken token)
        {
            // The bet is stored before the update so the model lookup uses the new bet. Passing
            // true makes filled nodes show the static state instead of the win animation.
            _currentBetValue = betValue;
            return UpdateProgressAsync(true, token);
        }

        public async Task UpdateStateAsync(CancellationToken token, bool isFs)
        {
            try
            {
                // The buy bonus button is hidden only when the buy bonus feature for the current
                // slot id is enabled and the current bet's meter is completed.
                if (_featuresChecker.IsEnabled(_bonusFeatureTypeHolder.GetFeatureType(_currentSlotIdStorage.CurrentSlotId)) && _model.IsCompleted(_currentBetValue))
                {
                    _buyBonusButtonController.HideButton();
                }

                if (_model.IsCompleted(_currentBetValue))
                {
                    // A completed meter puts the footer into busy spin, and ResetProgressAsync is
                    // where it returns to idle.
                    _footer.ToBusySpin();
                }
                // Cancellation of this update is absorbed by the catch below, so callers never
                // receive OperationCanceledException from this method.
                await UpdateProgressAsync(false, token, isFs);
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void UpdateModel()
        {
            // Each bet listed by the provider gets one item. A bet the provider cannot resolve is
            // stored with value 0, and the icon set is fetched again for every bet.
            var progressByBetProvider = _progressByBetDataProvider.GetData(); 
	    foreach (var bet in progressByBetProvider.ItemsBets)
	    {
		var sucess = progressByBetProvider.TryGetItem(bet, out var item);
		var value = sucess ? item.Value : 0;
	
		var icons = _progressIconsProvider.GetItems();
		var progressItemModel = new Slot261SpinProgressItemModel(bet, value, icons);
		_model.Set(progressItemModel);
	    }
        }
        
        private async Task UpdateProgressAsync(bool isBetChanged, CancellationToken token, bool isFs = false)
        {
            try
            {
                // In free spins nothing is animated.
                if (isFs)
                {
                    return;
                }
                
                var model = _model.Get(_currentBetValue);
		var isCompleted = _model.IsCompleted(_currentBetValue);
                // Panel and reel updates run in parallel, and both must finish before the size is
                // synced. The reel call has its own cancellation wrapper in addition to the
                // combined one.
                await Task.WhenAll(
                    _panelController.UpdateProgressAsync(model.ProgressValue, isBetChanged, token),
                    _spinReelProgressController.SetReelsByBetProgressAsync(model.StickyIndexes, model.BetValue, isBetChanged, isCompleted, token).WithCancellation(token))
                    .WithCancellation(token);
                UpdateProgress();
            }
            catch (Exception)
            {
                // Any failure, including cancellation, ends the update without reaching the
                // caller.
                return;
            }
            finally
            {
                // Runs on every exit path, including the early free-spin return, so the model's
                // progress size is synced from the calculator even when no animation ran.
                UpdateProgress();
            }
        }

        private async Task CreateStickyIconsAsync(CancellationToken token)
        {
            // Icons must exist before the animation runs on them, and each step stops on
            // cancellation.
            await _tallStickyIconsController.CreateIconsAsync(token).WithCancellation(token);
            await _tallStickyIconsController.RunAnimationAsync("anim", token).WithCancellation(token);
        }

        public void UpdateProgress()
        {
            // The calculator may return null, in which case the model keeps its current size.
            var itemOrNull = _progressBarSizeCalculator.ProgressByBetItemModel();
            if (itemOrNull != null)
            {
                _model.SetProgressSize(itemOrNull.Size);
            }
        }
        
        public async Task TriggerWildsAsync(CancellationToken token)
        {
            // Wilds trigger only when the current bet's meter is completed and the spin response
            // carries mystery icon replacements.
            if (!_model.IsCompleted(_currentBetValue))
            {
                return;
            }

            if (_spinResponseProvider.Current.MysteryIconReplacements != null)
            {
                // Each replacement keeps its position, while its from and to icon ids are swapped
                // relative to the response.
                var replacements = _spinResponseProvider.Current.MysteryIconReplacements.MysteryIconReplacements.Select(x=> new Slot376MysteryIconReplacementModel()
                {
                    Position = x.Position,
                    FromIconId =  x.ToIconId,
                    ToIconId = x.FromIconId
                }).ToList();
                
                try
                {
                    await CreateStickyIconsAsync(token);
                }
                finally
                {
                    // Because this is the finally block, icon substitution, the view reel rewrite
                    // and cleanup of the sticky and overlapping icon objects all happen even when
                    // creation or animation is cancelled or throws.
                    _substituter.SubstituteIcons();
                    _viewReelsModifier.UpdateViewReels(_spinResponseProvider.Current.ViewReels, replacements, false);
                    _tallStickyIconsController.DisposeObjects();
                    _overlappingController.Clear();
                }
            }
        }

        public async Task ResetProgressAsync(CancellationToken cancellationToken)
        {
            // Nothing happens unless the current bet's meter is completed, so this can be called
            // after every spin and acts only on a full meter.
            if (!_model.IsCompleted(_currentBetValue))
            {
                return;
            }

            _spinReelProgressController.ResetByBetProgress();
            _model.Remove(_currentBetValue);
            // Progress 0 with no bet change sends every node to default. The footer then leaves
            // the busy state that UpdateStateAsync set.
            await _panelController.UpdateProgressAsync(0, false, cancellationToken);
            _footer.ToIdleSpin();
        }
	
	public void HideProgress()
	{
	    _panelController.HideProgressBar();
	} 
    }
}
