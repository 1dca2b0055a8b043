/*
 * Turns the auto-spin reel sound on and off in response to event messages. Auto-spin Start and
 * PlaySound post the "sound" event to the "reels_spin_auto" scene object. Auto-spin End, StopSound
 * and the free-spins Start message post "fade_out" to it.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using AutoSpinEvents = ZALVETIA.Machines.Slot.Events.AutoSpinEvents;
using ZALVETIA.Machines.Slot.Slot.Slot113;
using Evtero.Ext;
using Evtero.Scene.V2;
using static ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot113
{
    class Slot113AutoSpinSoundComponent : ListenerSlotComponent, IListener<AutoSpinEvents.Start>, IListener<AutoSpinEvents.End>, IListener<AutoSpinEvents.PlaySound>, IListener<AutoSpinEvents.StopSound>, IListener<Start>
    {
        private SceneObject _autoSpinSound;

        public override void Initialize()
        {
            base.Initialize();

            // May stay null if the sounds scene has no such object; PlaySound and StopSound then
            // do nothing instead of throwing.
            _autoSpinSound = MachineEnvironment.SoundsScene.FindById<SceneObject>("reels_spin_auto");
        }

        public void Handle(AutoSpinEvents.Start message)
        {
            PlaySound();
        }

        public void Handle(AutoSpinEvents.End message)
        {
            StopSound();
        }

        public void Handle(AutoSpinEvents.PlaySound message)
        {
            PlaySound();
        }

        public void Handle(AutoSpinEvents.StopSound message)
        {
            StopSound();
        }

        /// <summary>
        /// Start here is the free-spins Start type brought in by the static using, so entering free
        /// spins fades out the auto-spin sound.
        /// </summary>
        public void Handle(Start message)
        {
            StopSound();
        }

        private void PlaySound()
        {
            if (_autoSpinSound != null)
            {
                _autoSpinSound.PostStateMachineEvent("sound");
            }
        }

        private void StopSound()
        {
            if (_autoSpinSound != null)
            {
                _autoSpinSound.PostStateMachineEvent("fade_out");
            }
        }
    }
}
