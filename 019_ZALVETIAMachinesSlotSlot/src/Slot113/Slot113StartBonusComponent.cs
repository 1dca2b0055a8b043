/*
 * Starts the bonus game inside the door opener's framing: fade in, open the door, mute, run the
 * bonus, close the door, fade out and restore the sound, each step awaited in turn. A normal bonus
 * and a recovered bonus share this sequence, and recovery also sends PopupIsOpened before it and
 * PopupIsClosed after it.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot113
{
    using System.Threading.Tasks;

    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.Events;

    using Slots.Common;
    using Slots.Common.Machines;

    internal class Slot113StartBonusComponent : StateMachineStartBonusComponent
    {
        #region Fields

        private readonly Slot113DoorOpenerComponent _doorOpenerComponent;

        #endregion

        public Slot113StartBonusComponent(Slot113DoorOpenerComponent doorOpenerComponent)
            : base(false)
        {
            _doorOpenerComponent = doorOpenerComponent;
        }

        #region Private Methods

        /// <summary>
        /// Declared async void, so callers cannot await the bonus sequence.
        /// </summary>
        protected override async void OnBonus()
        {
            await StartBonusInternal(isRestored: false);
        }

        protected override async void OnBonusRecovery()
        {
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>(null);
            await StartBonusInternal(isRestored: true);
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsClosed>(null);
        }

        private async Task StartBonusInternal(bool isRestored)
        {
            await _doorOpenerComponent.ShowFadeAsync();
            await _doorOpenerComponent.OpenDoorAsync();
            // Sound is muted only after the door is open, and it is played again only after the
            // fade is hidden.
            _doorOpenerComponent.MuteSound();
            await StartBonusAsync(isRestored, -1);
            await _doorOpenerComponent.CloseDoorAsync();
            await _doorOpenerComponent.HideFadeAsync();
            _doorOpenerComponent.PlaySound();
        }

        #endregion
    }
}
