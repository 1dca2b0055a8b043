using Slots.Common;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot158
{
    /// <summary>
    /// Machine 158's free spins' background sounds, one for each count of fields (the sounds' scene's "reels_spin_0",
    /// "reels_spin_1" and "reels_spin_2": the last two names invented): the free spins play the sound of the fields
    /// they switch to.
    /// </summary>
    internal class Slot158AlternativeFreeSpinsBgSoundComponent : AlternativeFreeSpinsBgSoundComponent, IListener<Slot158Events.EnginesSwitched>
    {
        public Slot158AlternativeFreeSpinsBgSoundComponent()
            : base("reels_spin_0", "reels_spin_1", "reels_spin_2")
        {
        }

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            base.Unsubscribe();
        }

        public void Handle(Slot158Events.EnginesSwitched message)
        {
            if (message.IsFreeSpins)
            {
                PlayFreeSpinsBgSound(message.EngineCount / 2);
            }
        }
    }
}
