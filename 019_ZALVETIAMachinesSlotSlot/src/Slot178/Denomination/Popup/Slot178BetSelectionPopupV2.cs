/*
 * Extends the Slot125 bet selection popup so it highlights the bet used in the last spin: the bet
 * id is captured from the game response during post-initialization, and when the current
 * denomination is chosen, the matching bet's idle animation is played through a repeat interval.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using Evtero.Scene.V3;
using ZALVETIA.Machines.Slot.Slot.Slot125.Popups;
using System.Linq;
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot178.Denomination.Popup
{
    class Slot178BetSelectionPopupV2 : Slot125BetSelectionPopup
    {
        private int _currentBetId;

        protected override int IdCorrection => 0;

        public Slot178BetSelectionPopupV2(MachineEnvironment machineEnvironment, string scenePath) : base(machineEnvironment, scenePath)
        {

        }

        public override void PostInitialize(MachineEnvironment machineEnvironment, Dictionary<int, List<List<int>>> payTables, IList<int> betIds, bool showIdleAnimation)
        {
            // Captured before the base call, so the id is already set for anything the base
            // initialization runs.
            _currentBetId = machineEnvironment.ResponseWrapper.GameResponse.lastSpinResult.bet.id;
            base.PostInitialize(machineEnvironment, payTables, betIds, showIdleAnimation);
        }

        protected override void FindAndSetCurrentDenomination()
        {
            var currentBet = _bets.FirstOrDefault(b => b.BetId == _currentBetId);
            if (currentBet == null)
            {
                // Falls back to the last bet when the last spin's id matches none. Linq's Last
                // throws if _bets is empty.
                currentBet = _bets.Last();
            }
            // The chosen bet's idle animation is wrapped in a RepeatInterval, which replaces any
            // action the activator held before it is started.
            _actionActivator.Action = new RepeatInterval(currentBet.IdleAnimation, 0);
            _actionActivator.Start();
        }
    }
}
