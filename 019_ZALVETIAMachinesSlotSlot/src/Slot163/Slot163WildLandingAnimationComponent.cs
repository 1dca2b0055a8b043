/*
 * Keeps the Slot125 wild landing behaviour for the given engine and icon ids, but each landing
 * starts a flying object from the landed cell and asynchronously sends KeyLandingEnded when the
 * flight finishes.
 */
using System;
using Slots.Common;
using ZALVETIA.Machines.Slot.SlotCommon.Slot163;
using ZALVETIA.Machines.Slot.Slot.Slot125;

namespace ZALVETIA.Machines.Slot.Slot.Slot163
{
    internal class Slot163WildLandingAnimationComponent : Slot125WildLandingAnimationComponent
    {
        public Slot163WildLandingAnimationComponent(int engineIndex, bool playLandingAfterStopPressed, params int[] iconsIds)
            : base(engineIndex, playLandingAfterStopPressed, iconsIds)
        {
        }

        protected override void OnLandingStarted(int engineIndex, int reelIndex, int lineIndex, int iconId)
        {
            Action onFinish = () => MachineEnvironment.EventAggregator.SendMessageAsync<Slot163Events.KeyLandingEnded>();
            _flyingObjectActivator.StartFlying(engineIndex, reelIndex, lineIndex, onStop: null, onFinish: onFinish);
        }
    }
}
