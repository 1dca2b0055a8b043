using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The reels' sounds of a slot whose sounds scene holds the anticipation sounds of a count of reels (120's builder
    /// gives five): a reel's anticipation plays its reel's among them (the last past it), the rest as the common model
    /// finds them; the same rule as <see cref="MultiEngineAnticipationSpinSoundComponent"/>, under the name 120's
    /// builder gives it.
    /// </summary>
    public class NReelSpinSoundComponent : MultiEngineAnticipationSpinSoundComponent
    {
        public NReelSpinSoundComponent(int reelCount) : base(reelCount)
        {
        }
    }
}
