/*
 * Holds an icon's id with the cell it falls from and the cell it lands on; only the id can change
 * afterwards.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot197.Scoops
{
    internal class Slot197FallenIcon
    {
        public Slot197FallenIcon(int iconId, int from, int to)
        {
            IconId = iconId;
            PostionFrom = from;
            PostionTo = to;
        }

        public int PostionFrom { get; }

        public int PostionTo { get; }

        public int IconId { get; set; }
    }
}
