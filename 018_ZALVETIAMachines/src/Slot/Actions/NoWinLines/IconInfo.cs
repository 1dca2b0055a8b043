/*
 * One icon's id, with the reel, row and ordinal number it sits at.
 */
namespace ZALVETIA.Machines.Slot.Actions.NoWinLines
{
    public struct IconInfo
    {
        public int IconId;
        public int ReelId;
        public int RowId;
        public int OrdinalNumber;
    }
}
