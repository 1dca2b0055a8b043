namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The free spins' own background sounds (the sounds scene's nodes of the given ids) through their play and stop
    /// states: played as the free spins begin, stopped as they end.
    /// </summary>
    public class AlternativeFreeSpinsBgSoundComponent : AlternativeCustomFreeSpinsBgSoundComponent
    {
        public AlternativeFreeSpinsBgSoundComponent(params string[] soundIds)
            : base("play", "stop", soundIds)
        {
        }
    }
}
