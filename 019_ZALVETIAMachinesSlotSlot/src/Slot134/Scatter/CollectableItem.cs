namespace ZALVETIA.Machines.Slot.Slot.Slot134.Scatter
{
    /// <summary>A prize tier of the collectable free spins: the sticky count it pays for, its slot in the header and its prize.</summary>
    internal class CollectableItem
    {
        public int Index { get; set; }

        public int SceneIndex { get; set; }

        public int Prize { get; set; }
    }
}
