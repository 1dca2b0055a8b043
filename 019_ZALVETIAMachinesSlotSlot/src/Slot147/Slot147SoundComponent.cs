using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot147
{
    /// <summary>
    /// Machine 147's spins' background sounds: the free spins' and the auto spins' sounds of the names given, as its
    /// sibling 142's builder plays them (<see cref="AlternativeAutoSpinsSoundComponent"/>).
    /// </summary>
    internal class Slot147SoundComponent : AlternativeAutoSpinsSoundComponent
    {
        public Slot147SoundComponent(string freeSpinSoundName, string autoSpinSoundName)
            : base(freeSpinSoundName, autoSpinSoundName)
        {
        }
    }
}
