/*
 * Sound component that handles each Begin message by stopping the free spins background sound
 * while free spins are active and the auto spin sound while auto spins are on. The two checks are
 * independent, so one message can stop both sounds.
 */
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Components
{
    internal class Slot417AutoSpinsFreeSpinsSoundComponent : AutoSpinsFreeSpinsSoundComponent,
        IListener<Begin>
    {
        public Slot417AutoSpinsFreeSpinsSoundComponent(SlotStateListenerComponent stateListener,
            string freeSpinSoundName = "free_spins_bg",
            string autoSpinSoundName = "reels_spin_1",
            string respinSoundName = "respin_background")
            : base(stateListener, freeSpinSoundName, autoSpinSoundName, respinSoundName)
        {
        }
        
        public void Handle(Begin message)
        {
            if (IsFreeSpins)
            {
                StopFreeSpinsBgSound();
            }

            if (_stateListener.IsAutoSpins)
            {
                StopAutoSpinSound();
            }
        }
    }
}
