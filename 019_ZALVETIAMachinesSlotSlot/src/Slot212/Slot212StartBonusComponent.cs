/*
 * Runs a bonus by broadcasting it and waiting for whoever handles it. StartBonusAsync sends
 * OnBonus with an awaiter and waits for that awaiter. It then announces BonusFinished and resumes
 * the slot.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using ReelsEngine;
using Slots.Common;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    internal class Slot212StartBonusComponent : ProgressiveStateMachineStartBonusComponent
    {
        public Slot212StartBonusComponent(bool isClearScreen) : base(isClearScreen)
        {
        }

        /// <summary>
        /// Left empty so that this component adds no event listeners and removes none.
        /// </summary>
        public override void Subscribe()
        {
        }

        public override void Unsubscribe()
        {
        }

        protected override async Task StartBonusAsync(bool isRestored, int bonusId = -1)
        {
            var awaiter = new Awaiter<bool>(true);
            // The awaiter is handed to OnBonus receivers, and execution continues past the await
            // only once it completes.
            awaiter.AddRef();
            var startParams = GetStartParams(isRestored, bonusId);
            MachineEnvironment.EventAggregator.SendMessage(new SlotEvents.OnBonus(awaiter, startParams));
            await awaiter;
            // The finished event reports StartRound from the start params as its BonusId, not the
            // bonusId argument.
            MachineEnvironment.EventAggregator.SendMessage(new SlotEvents.BonusFinished
            {
                BonusId = startParams.StartRound,
            });
            ResumeSlot(true);
        }
    }
}
