/*
 * Plays the jackpot wheel for each jackpot icon of the current spin, one icon at a time. For each
 * icon it picks the reel engine, localizes the index, and plays anticipation. It then opens the
 * wheel popup for the icon and finds the matching wheel sector. Next it reads the reward amount
 * from the response and the bowl multiplier, and runs the jackpot and panel animations. Last, it
 * restores the icon's drawable and adds the multiplied amount to the total win. Cancellation at
 * any wait stops the remaining icons.
 */
using System.Linq; 
using System.Threading; 
using System.Threading.Tasks; 
using ZALVETIA.Machines.Core; 
using ZALVETIA.Machines.Core.BaseGame; 
using ZALVETIA.Machines.Core.ReelNetAPI; 
using ZALVETIA.Machines.Shared.Popups; 
using ZALVETIA.Machines.Shared.Slot; 
using ZALVETIA.Machines.Shared.Slot.BowlProgression; 
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot; 
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Animation; 
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type; 
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Controller; 
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount; 
using ZALVETIA.Machines.Slot.Slot.Slot451.Jackpot; 
using ZALVETIA.Machines.Slot.Slot.Slot451.Model; 
using ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic; 
using Evtero; 
using Evtero.Ext; 
using Evtero.Utils; 
using Slots.Common.BlockingAction; 
using Slots.Common.Helpers; 
 
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Wheel 
{ 
    public class Slot451WheelProcessor 
    { 
        private readonly Slot451ReelEngineProvider _reelEngineProvider; 
        private readonly Slot451JackpotController _jackpotController; 
        private readonly Slot451WheelDataProvider _wheelDataProvider; 
        private readonly IMachineOpenPopupManager _machineOpenPopupManager; 
        private readonly Slot451WheelConfig _wheelConfig; 
        private readonly IResponseProvider<Slot451MaasSpinModel> _responseProvider; 
        private readonly IFooterWinAmountCalculatorController _totalWinController; 
        private readonly SlotBowlDataProvider _bowlDataProvider; 
        private readonly IPersonalJackpotPanelController _personalJackpotPanelController; 
        private readonly JackpotPanelItemAnimationController _jackpotPanelControl; 
        private readonly IJackpotTypeToIdMappingConfig _jackpotTypeToIdMappingConfig; 
 
        public Slot451WheelProcessor(Slot451ReelEngineProvider reelEngineProvider, 
            Slot451JackpotController jackpotController, Slot451WheelDataProvider wheelDataProvider, 
            IMachineOpenPopupManager machineOpenPopupManager, Slot451WheelConfig wheelConfig, 
            IResponseProvider<Slot451MaasSpinModel> responseProvider, 
            SlotBowlDataProvider bowlDataProvider, IFooterWinAmountCalculatorController totalWinController, 
            IPersonalJackpotPanelController personalJackpotPanelController, 
            JackpotPanelItemAnimationController jackpotPanelControl, IJackpotTypeToIdMappingConfig jackpotTypeToIdMappingConfig) 
        { 
            _reelEngineProvider = reelEngineProvider; 
            _jackpotController = jackpotController; 
            _wheelDataProvider = wheelDataProvider; 
            _machineOpenPopupManager = machineOpenPopupManager; 
            _wheelConfig = wheelConfig; 
            _responseProvider = responseProvider; 
            _bowlDataProvider = bowlDataProvider; 
            _totalWinController = totalWinController; 
            _personalJackpotPanelController = personalJackpotPanelController; 
            _jackpotPanelControl = jackpotPanelControl; 
            _jackpotTypeToIdMappingConfig = jackpotTypeToIdMappingConfig; 
        } 
 
        /// <summary>
        /// Single mode sends every icon to engine 0, and ConvertIconIndex leaves reels below
        /// ReelCount unchanged.
        /// </summary>
        public Task SingleProcessAsync(CancellationToken token) => 
            ProcessIconsAsync(token, _ => _reelEngineProvider.GetSingleReelEngine()); 
 
        public Task DoubleProcessAsync(CancellationToken token) => 
            ProcessIconsAsync(token, iconIndex => _reelEngineProvider.GetDoubleReelEngine(iconIndex.Reel)); 
 
        /// <summary>
        /// This overload opens the wheel popup as a blocking machine action and completes when the
        /// popup task ends.
        /// </summary>
        public Task SingleProcessAsync(Slot451WheelWinModel wheelWinModel, CancellationToken token) => 
            _machineOpenPopupManager.OpenPopupAsync<Slot451WheelController, Slot451WheelWinModel, Unit>( 
                wheelWinModel, token, BlockingActionCommandType.WheelPopup, true, BlockingActionSource.Machine 
            ); 
 
        private async Task ProcessIconsAsync(CancellationToken token, 
            System.Func<IconIndex, IReelEngine> getReelEngine) 
        { 
            // Icons run strictly in sequence; each one's full chain completes before the next
            // starts.
            var jackpotIcons = _wheelDataProvider.GetJackpotIconsOnSpin(); 
 
            foreach (var iconIndex in jackpotIcons) 
            { 
                var engine = getReelEngine(iconIndex); 
                // The engine is chosen from the original index, while the entity lookup and sector
                // match use the localized one.
                var iconIndexTmp = _reelEngineProvider.ConvertIconIndex(iconIndex); 
                var entity = engine.GetStopedEntity(iconIndexTmp.Reel, iconIndexTmp.Line); 
                engine.StartAnimation(entity, "anticipation", null); 
                // Each wait passes the token twice, so cancellation ends the loop with an
                // exception and skips later icons.
                await GameTimer.Wait(_wheelConfig.IconAnticipationDelay, token: token) 
                    .WithCancellation(token); 
                await SingleProcessAsync(new Slot451WheelWinModel 
                { 
                    IconId = iconIndexTmp.DrawableIndex 
                }, token); 
                await GameTimer.Wait(_wheelConfig.SingleProcessDelay, token: token) 
                    .WithCancellation(token); 
                // First throws if no configured sector has this icon id.
                var winSector = _wheelConfig.JackpotWheelSectors 
                    .First(i => i.IconId == iconIndexTmp.DrawableIndex); 
 
                var point = iconIndex.AsPoint(); 
                // The reward is matched by jackpot type name and by swapped coordinates. Example:
                // an icon whose AsPoint gives X 2, Y 1 matches an IconLocation of X 1, Y 2. First
                // throws when nothing matches.
                var amount = _responseProvider.Current.PersonalJackpot.RewardData 
                    .First(i => i.Type == winSector.JackpotType.ToString() 
                                && i.TriggerData.IconLocation.X == point.Y 
                                && i.TriggerData.IconLocation.Y == point.X) 
                    .Amount; 
                // With no multiplier milestone, the multiplier falls back to 1.
                var additionalMultiplier = _bowlDataProvider.GetCurrentMilestoneUpdateItemModel("multiplier")?.Total ?? 1; 
                var typeId = 0; 
                // When the type has no mapping, typeId ends as 0 and that id is animated.
                _jackpotTypeToIdMappingConfig.TypeToIdMapping.TryGetValue(winSector.JackpotType, out typeId); 
                _jackpotPanelControl.Anim(typeId); 
                await _jackpotController.ProcessJackpotAsync(winSector.JackpotType, winSector.MultiplierValue, 
                    amount, additionalMultiplier, token); 
                _personalJackpotPanelController.ResetForJackpot(winSector.JackpotType); 
 
                // Anticipation plays again after the jackpot sequence and before the drawable is
                // set.
                engine.StartAnimation(entity, "anticipation", null); 
                await GameTimer.Wait(_wheelConfig.IconAnticipationDelay, token: token) 
                    .WithCancellation(token); 
 
                var drawableIndex = engine.EntitiesEngine 
                    .GetComponentIndex(ReelsEngine.Components.ComponentNames.DrawableIndex); 
 
                // The entity's drawable component is set back to the icon's drawable index.
                entity.Set(drawableIndex, iconIndexTmp.DrawableIndex); 
                // Example: a reward of 500 with a multiplier of 3 adds 1500 to the total win.
                await _totalWinController.AddAmountAsync(amount * additionalMultiplier, 
                    _wheelConfig.UpdateTotalWinDelay, token); 
            } 
        } 
    } 
} 
