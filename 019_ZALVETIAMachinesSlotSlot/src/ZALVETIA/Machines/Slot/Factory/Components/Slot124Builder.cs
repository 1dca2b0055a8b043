using ZALVETIA.Machines.Slot.Slot.Slot124;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 124: the default component set on its six reels of four rows, with the tall wilds as super
    /// symbols (a win line's wild animates over the reel's four rows) and the machine's name in the footer.
    /// </summary>
    public class Slot124Builder : CommonComponentsBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new Slot124SlotParameters { WildEnumerator = new BaseWildEnumerator(4) };
        }
    }
}
