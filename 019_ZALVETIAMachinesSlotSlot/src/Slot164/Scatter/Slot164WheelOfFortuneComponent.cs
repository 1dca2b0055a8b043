/*
 * Runs the wheel-of-fortune bonus when a scatter starts and then shows the win popup.
 * ScatterOnEntered filters the spin, and ProcessWheelAsync drives the bonus through round setup,
 * show and run. ProcessWinResultAsync then splits the chosen scatter id into a game zone and a row
 * of the wild reels table before handing the result on. Initialize must run first, since it caches
 * the cancellation source, reel engines and popup controller used later.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot164.Scatter
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using ZALVETIA.Machines.Slot.Components.PopupsComponents;
    using ZALVETIA.Machines.Slot.Events;
    using ZALVETIA.Machines.Slot.MultiEngine;
    using ZALVETIA.Machines.Slot.Scatter;
    using Machines.Slot.Components.ProgressPanel;
    using Evtero.Ext;
    using System.Collections.Generic;
    using ReelsEngine;
    using ZALVETIA.Machines.Slot.SlotCommon.Slot106;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Scene.V2;
    using MinigameEngine;
    using ZALVETIA.Machines.Slot.Slot.Slot134.Scatter;
    using Slots.Common.Utils.AnimatePropertyActions;

    internal class Slot164WheelOfFortuneComponent: FreeSpinsOrMinigameScatterComponent
    {
        private const int SlotsCountWheelSectors = 8;

        private readonly Slot164WheelOfFortuneBonus _bonus;
        private readonly List<List<int>> _wildReelsTable;

        private CancellationTokenSource _cancellationTokenSource;
        private ReelEngine[] _reelEngines;
        private SlotPopupController _slotPopupController;

        public Slot164WheelOfFortuneComponent(Slot164WheelOfFortuneBonus scatterBonus, List<List<int>> reelsTableConfiguration) : base(scatterBonus)
        {
            _bonus = scatterBonus;
            _wildReelsTable = reelsTableConfiguration;
        }

        public override void Initialize()
        {
            base.Initialize();

            _cancellationTokenSource = MachineEnvironment.CancellationTokenSource;

            _bonus.Initialize(MachineEnvironment);

            // Throws if the environment is not a multi-engine one.
            var environment = (MultiEngineMachineEnvironment)MachineEnvironment;
            _reelEngines = environment.MultiReelEngines.ReelEngines.ToArray();

            _slotPopupController = new SlotPopupController(MachineEnvironment.EventAggregator);
        }

        protected async override void ScatterOnEntered()
        {
            // Only acts when the spin's minigame id is one of the bonus's ids and no free-spin
            // mode is set, which is marked by -1.
            if (!_bonus.BonusIds.Contains(SpinResult.minigameId) || SpinResult.freeSpinModeId != -1)
            {
                return;
            }

            // A null result means the bonus was cancelled, so no win popup is shown.
            var result = await ProcessWheelAsync();
            if (result != null)
            {
                await ProcessWinResultAsync(result);
            }
        }

        private async Task<SlotBonusResult> ProcessWheelAsync()
        {
            SlotBonusResult result = null;

            try
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
                var scale = MachineEnvironment.SlotScene.GetTransformModel().Scale;
                await _bonus.SetRoundParametersAsync(MachineEnvironment.BetManager, scale, _cancellationTokenSource);

                await _bonus.ShowAsync();
                result = await _bonus.Run(SpinResult);

                // Stops animations only on active reel engines, before the end of the bonus is
                // announced.
                foreach (var engine in _reelEngines.Where(engine => engine.Active))
                {
                    engine.StopAllAnimations();
                }

                MachineEnvironment.EventAggregator.SendMessage<SlotEvents.BonusFinished>();
            }
            catch (OperationCanceledException)
            {
                // On cancellation the bonus releases its resources and null is returned;
                // BonusFinished is not sent.
                _bonus.CleanResources();
            }

            return result;
        }

        private async Task ProcessWinResultAsync(SlotBonusResult result)
        {
            try
            {
                using (var popup = new Slot164ScatterWinPopup(MachineEnvironment))
                {
                    // Same split the popup uses to stop its wheels: with Id 13, index is 1 and
                    // count is 5, so the popup gets index + 2 = 3 and the size of row 5 of the
                    // wild reels table.
                    int index = result.ScatterInfo.Id / SlotsCountWheelSectors;
                    int count = result.ScatterInfo.Id % SlotsCountWheelSectors;

                    popup.Init(result.ScatterInfo.FreeSpinCount, index + 2, _wildReelsTable[count].Count);
                    await _slotPopupController.ShowAsync(popup);

                    var scatterResponse = GameStateMachine.Scatter.CurrentResponse;
                }

                // Written after the popup is disposed and before ProcessResult, so the result sees
                // zone index + 2, which is 3 in the example above.
                GameStateMachine.Scatter.CurrentResponse.ActiveGameZones[0] = result.ScatterInfo.Id / SlotsCountWheelSectors + 2;

                ProcessResult(result);
            }
            catch (OperationCanceledException)
            {

            }
        }
    }
}
