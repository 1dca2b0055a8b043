/*
 * Column and row of a tile in a TileMap grid. Invalid (−1, −1) marks a position off the map, and
 * the static Equals compares both fields.
 */
namespace Evtero.Scene.V3.Iso
{
    public struct TileIndex
    {
        public int Column;
        public int Row;

        public static readonly TileIndex Invalid = new TileIndex(-1, -1);
        public static readonly TileIndex Zero = new TileIndex(0, 0);

        public TileIndex(int column, int row)
        {
            Column = column;
            Row = row;
        }

        public static bool Equals(in TileIndex tileIndex1, in TileIndex tileIndex2) 
            => tileIndex1.Column == tileIndex2.Column && tileIndex1.Row == tileIndex2.Row;
    }
}
