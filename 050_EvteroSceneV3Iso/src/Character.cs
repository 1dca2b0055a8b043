/*
 * Holds a character's view node, 2D map position, facing and speed, and turns positions into tile
 * indices through the given TileMap. Isometric positions are first converted back to 2D, and every
 * lookup is offset by half a tile.
 */
using System;

namespace Evtero.Scene.V3.Iso
{
    public class Character
    {
        public readonly AbstractNode View;
        public Vector2D Position2D;
        public IsoDirection Direction;
        public float Speed = 1;

        public Character(AbstractNode view)
        {
            View = view;
        }

        public void Index(TileMap map, out TileIndex index)
            => IndexAt(in Position2D, map, out index);

        public void IndexAtIso(in Vector2D isoPosition, TileMap map, out TileIndex index)
        {
            map.Position2DAtIso(in isoPosition, out Vector2D position2D);
            IndexAt(in position2D, map, out index);
        }

        public void IndexAt(in Vector2D position, TileMap map, out TileIndex index)
        {
            // Adding TileCenter snaps to the nearest tile corner: with tile size 32, position (20,
            // 0) looks up (36, 16), which is column 1, row 0.
            Vector2D.Add(in position, in map.TileCenter, out Vector2D tilePosition);
            map.IndexAt(in tilePosition, out index);
        }
    }
}
