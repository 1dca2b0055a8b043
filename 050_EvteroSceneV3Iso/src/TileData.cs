/*
 * Per-tile state: flags, a height by which characters on the tile are raised, and the tile's layer
 * node.
 */
using System;

namespace Evtero.Scene.V3.Iso
{
    public struct TileData
    {
        public TileFlags Flags;
        public int Height;
        public ContainerNode View;

        /// <summary>
        /// Lookups outside the map get a copy of this value, so PassLess reports true for them.
        /// </summary>
        public static readonly TileData Empty = new TileData()
        {
            Flags = TileFlags.PassLess
        };

        public static bool PassLess(in TileData data) 
            => (data.Flags & TileFlags.PassLess) != 0;

        /// <summary>
        /// Only the PassLess bit changes; any other flag bits are kept.
        /// </summary>
        public static void SetPassLess(ref TileData data, bool passLess)
        {
            if (passLess)
            {
                data.Flags |= TileFlags.PassLess;
            }
            else
            {
                data.Flags &= ~TileFlags.PassLess;
            }
        }
    }
}
