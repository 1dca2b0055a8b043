/*
 * Turns the player's scatter pick into the start of free spins. The popup built here reports the
 * selected game, and the choice must be free spins. The current scatter response is then filled
 * with the spin count and mode. A start message is sent, and its listeners are awaited before the
 * count update goes out and the game state machine resumes.
 */
using System;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.V2;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using static ReelsEngine.EventArgs.FreeSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot174.ScatterGame
{
    internal class Slot174FreeSpinsSelectorComponent : ScatterGameSelectorComponent
    {
        protected override IScatterPopup CreateScatterPopup()
        {
            var popupItem = MachineEnvironment
                .SlotUiControlFactory
                .CreateAndInitialize<Slot174ScatterPopup>();
            
            popupItem.Init(_scatterGameRequest, new ScatterPopupConfigurationDto());
            return popupItem;
        }


        protected override void OnFinished(GameSelected gameSelected)
        {
            // The pending task is completed before the type check, so anything awaiting it is
            // released even when the throw below follows.
            _taskCompletionSource?.TrySetResult(true);
            if (gameSelected.Type != FeaturedType.FreeSpins)
            {
                throw new InvalidOperationException("Only FreeSpins game type allowed!");
            }

            var response = GameStateMachine.Scatter.CurrentResponse;
            StartFreeSpins(gameSelected, response);
        }
        
        protected override void StartFreeSpins(GameSelected gameSelected, SpinResponse response)
        {
            // The popup stores the chosen free spin count in TotalWin, so this cast gives the
            // count, and the same number is written as the current count, the total and the free
            // spins count.
            var freeSpin = (int)gameSelected.TotalWin;
            response.freeSpinModeId = gameSelected.SelectedInfo.Id;
            response.CurrentFreeSpins = freeSpin;
            response.TotalFreeSpins = freeSpin;
            response.FreeSpins.Count = freeSpin;
            response.FreeSpins.IsBegin = true;
            StartFreeSpinPopup(response);
        }
        
        private async void StartFreeSpinPopup(SpinResponse response)
        {
            var awaiter = new Awaiter();
            awaiter.AddRef();
            MachineEnvironment.EventAggregator.SendMessage(
                new Start(awaiter, 0, response.TotalFreeSpins, response.CurrentFreeSpins, response.freeSpinModeId)
            );
            // Its own reference held while the start is sent; the listeners hold theirs.
            awaiter.Release();
            // Continues only after every listener has released its reference to the awaiter, so
            // the count update and the resume come after the start has been handled.
            await awaiter;
            MachineEnvironment.EventAggregator.SendMessageAsync(
                new UpdateCount(response.TotalFreeSpins, response.TotalFreeSpins, 0)
            );
            GameStateMachine.Resume();
        }

        /// <summary>
        /// Left with no body, in place of the base centering.
        /// </summary>
        protected override void CenterPopup(GameComponent scene)
        {
            
        }
    }
}
