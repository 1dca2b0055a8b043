namespace ZALVETIA.Machines.Slot.Slot.Slot414.Configs
{
    /// <summary>The re-spins' held coins: the node they are held in and the empty icon left under them.</summary>
    public class Slot414StickyConfig
    {
        public string Holder { get; set; }

        public int EmptyIconId { get; set; }
    }
}
