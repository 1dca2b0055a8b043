/*
 * Runs the opening sequence of a respin round: trail animations, the pot hit, setting the respin
 * counter, the start popup, reel cleanup and adding sticky icons, in that order. It then checks
 * which lion triggered the respins, using the previous spin model first and then the start-game
 * model. The triggering side's reveal, boost and collect run concurrently with that lion's roar;
 * the other side follows with its own roar. Left is checked before right, and when neither mode
 * matches the worker ends after adding sticky icons.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Lions;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Pots;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails;
using ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Collect;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Workers
{
    public class Slot414ReSpinsUpgradeWorker : IWorker
    {
        /// <summary>
        /// Wait before each side's sticky reveal, so it starts after the lion roar has begun.
        /// </summary>
        private const int StickyShowDelay = 1000;
        
        private readonly ISlot414ReSpinReelStateController _reSpinsReelStateController;
        private readonly ISlot414PotController _potController;
        /// <summary>
        /// Keyed by IsExtendedGrid; ToDictionary throws on duplicate keys.
        /// </summary>
        private readonly Dictionary<bool, ISlot414TrailProcessor> _trailProcessors;
        private readonly Slot367ReSpinCounterController _reSpinCounterController;
        private readonly IResponseProvider<Slot367MaasSpinModel> _responseProvider;
        private readonly IResponseProvider<Slot367MaasStartGameModel> _startGameResponseProvider;
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        private readonly IReSpinsStartPopupController _reSpinPopupController;
        /// <summary>
        /// Keyed by IsFreeSpins, the same way as in the boost flow controller.
        /// </summary>
        private readonly Dictionary<bool, ISlot414LionsProcessor> _lionsProcessors;
        private readonly ISlot367StickyIconProcessor _stickyIconProcessor;
        
        private readonly IFramePulse _framePulse;
        private readonly ISlot367StickyIconBoostFlowController _boostFlowController;
        private readonly ISlot414CollectFlowController _collectFlowController;
        private readonly IResponseCondition<SpinResponse> _isFreeSpinsCondition;
        
        public Slot414ReSpinsUpgradeWorker(IReSpinsStartPopupController reSpinPopupController,
            IResponseProvider<Slot367MaasSpinModel> responseProvider,
            IResponseProvider<SpinResponse> spinResponseProvider,
            Slot367ReSpinCounterController reSpinCounterController,
            IList<ISlot414TrailProcessor> trailProcessors,
            ISlot414ReSpinReelStateController reSpinsReelStateController,
            ISlot414PotController potController,
            IList<ISlot414LionsProcessor> lionsProcessors,
            ISlot367StickyIconProcessor stickyIconProcessor,
            IFramePulse framePulse,
            IResponseProvider<Slot367MaasStartGameModel> startGameResponseProvider,
            IConditionProvider conditionProvider,
            ISlot367StickyIconBoostFlowController boostFlowController,
            ISlot414CollectFlowController collectFlowController)
        {
            _reSpinPopupController = reSpinPopupController;
            _responseProvider = responseProvider;
            _spinResponseProvider = spinResponseProvider;
            _reSpinCounterController = reSpinCounterController;
            _trailProcessors = trailProcessors.ToDictionary(x => x.IsExtendedGrid);
            _reSpinsReelStateController = reSpinsReelStateController;
            _potController = potController;
            _lionsProcessors = lionsProcessors.ToDictionary(x => x.IsFreeSpins);
            _stickyIconProcessor = stickyIconProcessor;
            _framePulse = framePulse;
            _startGameResponseProvider = startGameResponseProvider;
            _boostFlowController = boostFlowController;
            _collectFlowController = collectFlowController;
            _isFreeSpinsCondition =
                conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsFreeSpinsMode");
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            // Evaluated once, so both lion roars use the same processor.
            bool isFreeSpins = _isFreeSpinsCondition.IsSatisfied(_spinResponseProvider.Current, _spinResponseProvider.Previous);
            
            // The map is keyed by IsExtendedGrid but indexed with IsReSpinFromFreeSpin; a missing
            // key throws KeyNotFoundException.
            _trailProcessors[_responseProvider.Current.IsReSpinFromFreeSpin].PlayTrailAnimations();
            
            await _potController.GetHitActionAsync(token);
            
            // The counter is set before the popup, so it already shows the respin count when the
            // popup appears.
            _reSpinCounterController.SetCounter(_responseProvider.Current.ReSpinCount);
            
            await _reSpinPopupController.ShowPopupAsync(token);
            
            // Reels are cleaned before sticky icons are added, so the new icons are not cleared.
            _reSpinsReelStateController.CleanReels();
            
            await _stickyIconProcessor.AddStickyIconsAsync(false, token);

            // A null previous model falls through to the start-game model; a null start-game model
            // counts as no match.
            if (_responseProvider.Previous?.RespinMode == Slot367RespinMode.LeftLion ||
                _startGameResponseProvider.Current?.RespinMode == Slot367RespinMode.LeftLion)
            {
                // The first side's roar and reveal run together; the second pair starts only after
                // both have finished.
                await Task.WhenAll(
                    _lionsProcessors[isFreeSpins].GetLionRoarActions(Slot367RespinMode.LeftLion, token, true),
                    AddStickyWithDelayAsync(token, Slot367ScatPrizeSide.LeftPrize));
                
                // The right side uses the AfterLeft variant because the left side has already been
                // revealed.
                await Task.WhenAll(
                    _lionsProcessors[isFreeSpins].GetLionRoarActions(Slot367RespinMode.RightLion, token, true),
                    ShowValuesForRightWithDelayAsync(token));
            }
            else if (_responseProvider.Previous?.RespinMode == Slot367RespinMode.RightLion ||
                     _startGameResponseProvider.Current?.RespinMode == Slot367RespinMode.RightLion)
            {
                await Task.WhenAll(
                    _lionsProcessors[isFreeSpins].GetLionRoarActions(Slot367RespinMode.RightLion, token, true),
                    AddStickyWithDelayAsync(token, Slot367ScatPrizeSide.RightPrize));
            
                await Task.WhenAll(
                    _lionsProcessors[isFreeSpins].GetLionRoarActions(Slot367RespinMode.LeftLion, token, true),
                    ShowValuesForLeftWithDelayAsync(token));
            }
        }

        /// <summary>
        /// Shows sticky icons for the given side after the delay, then boosts and collects them;
        /// LeftPrize takes the left path and any other side takes the right.
        /// </summary>
        private async Task AddStickyWithDelayAsync(CancellationToken token, Slot367ScatPrizeSide side)
        {
            await GameTimer.Wait(StickyShowDelay, _framePulse, token);
            
            if (side == Slot367ScatPrizeSide.LeftPrize)
            {
                await _stickyIconProcessor.ShowStickyForLeftAsync(token);
                await BoostAndCollectIconsAsync(Slot367ScatPrizeSide.LeftPrize, token);
            }
            else
            {
                await _stickyIconProcessor.ShowStickyForRightAsync(token);
                await BoostAndCollectIconsAsync(Slot367ScatPrizeSide.RightPrize, token);
            }
        }

        private async Task ShowValuesForRightWithDelayAsync(CancellationToken token)
        {
            await GameTimer.Wait(StickyShowDelay, _framePulse, token);
            
            await _stickyIconProcessor.ShowStickyForRightAfterLeftAsync(token);
            await BoostAndCollectIconsAsync(Slot367ScatPrizeSide.RightPrize, token);
        }

        private async Task ShowValuesForLeftWithDelayAsync(CancellationToken token)
        {
            await GameTimer.Wait(StickyShowDelay, _framePulse, token);
            
            await _stickyIconProcessor.ShowStickyForLeftAfterRightAsync(token);
            await BoostAndCollectIconsAsync(Slot367ScatPrizeSide.LeftPrize, token);
        }

        /// <summary>
        /// Collection starts only after the boost, including its value reveal, has fully finished.
        /// </summary>
        private async Task BoostAndCollectIconsAsync(Slot367ScatPrizeSide side, CancellationToken token)
        {
            await _boostFlowController.BoostIconsAsync(side, token);
            await _collectFlowController.CollectIconsAsync(side, token);
        }
    }
}
