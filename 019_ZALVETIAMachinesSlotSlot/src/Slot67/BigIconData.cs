namespace ZALVETIA.Machines.Slot.Slot.Slot67
{
    /// <summary>
    /// A block of one special icon on the view, as Slot67MultiplierComponent.FindBigIcons fills it: the icon, the row
    /// it begins on (Reel), the reel it begins on (Line) and how many cells it spans each way (Size). A value, so two
    /// finds of one block are equal.
    /// </summary>
    public struct BigIconData
    {
        public int Id;

        public int Reel;

        public int Line;

        public int Size;
    }
}
