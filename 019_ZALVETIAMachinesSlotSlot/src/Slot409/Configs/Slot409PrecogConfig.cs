using ZALVETIA.Machines.Shared.Slot.Precog;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Configs
{
    /// <summary>
    /// The precog its regular stop shows (its precog controller's): its node, state and win threshold. No file gives
    /// them: invented.
    /// </summary>
    public class Slot409PrecogConfig : IPrecogConfig
    {
        public string PrecogId => "precog";

        public string AnimationState => "anim";

        public int WinMultiplier => 10;
    }
}
