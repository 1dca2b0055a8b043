/*
 * Stores a grid of TileData indexed [column, row] along with the tile size, and converts among
 * tile indices, flat 2D positions and isometric positions. Out-of-range lookups do not throw:
 * IndexAt yields TileIndex.Invalid and GetData returns a reference to a scratch copy of
 * TileData.Empty. Position2DAtIso and PositionIsoAt2D are inverses that include a one-tile shift
 * in isometric X.
 */
using Evtero.Utils;

namespace Evtero.Scene.V3.Iso
{
    public class TileMap
    {
        /// <summary>
        /// Scratch target for references handed out for invalid indices.
        /// </summary>
        private TileData _empty;
        public readonly TileData[,] Data;
        public readonly int TileSize;
        public readonly Vector2D TileCenter;
        public readonly Size Dimension;

        public TileMap(int tileSize, Size mapDimension)
        {
            TileSize = tileSize;
            TileCenter = new Vector2D(TileSize * .5f, TileSize * .5f);
            Dimension = mapDimension;
            Data = new TileData[mapDimension.Width, mapDimension.Height];
        }

        public bool IsValid(in TileIndex tileIndex)
            => tileIndex.Column >= 0 && tileIndex.Column < Dimension.Width &&
                tileIndex.Row >= 0 && tileIndex.Row < Dimension.Height;

        public ref TileData GetData(in TileIndex tileIndex)
        {
            // Resetting on every call discards any change a caller made through an earlier
            // reference to the scratch copy.
            _empty = TileData.Empty;

            if (!IsValid(tileIndex))
            {
                return ref _empty;
            }

            return ref Data[tileIndex.Column, tileIndex.Row];
        }

        public void IndexAt(in Vector2D position, out TileIndex index)
        {
            index = TileIndex.Invalid;

            // Negative coordinates are rejected before dividing, because the int cast truncates
            // toward zero and −5 / 32 would otherwise land in tile 0.
            if (position.X < 0 || position.Y < 0)
            {
                return;
            }

            // With tile size 32, position (70, 31) gives column 2, row 0.
            TileIndex tempIndex = new TileIndex((int)(position.X / TileSize), (int)(position.Y / TileSize));

            if (IsValid(tempIndex))
            {
                index = tempIndex;
            }
        }
        /// <summary>
        /// Gives the tile's top-left corner in 2D, with no range check.
        /// </summary>
        public void PositionAt(in TileIndex index, out Vector2D position)
        {
            position.X = index.Column * TileSize;
            position.Y = index.Row * TileSize;
        }

        /// <summary>
        /// Row-major order scaled by step: on a 10-wide map with step 2, tile (3, 1) gets 26.
        /// </summary>
        public int DrawOrder(in TileIndex index, int step)
            => (index.Column + index.Row * Dimension.Width) * step;
        
        public void IndexAtIso(in Vector2D isoPosition, out TileIndex index)
        {
            Position2DAtIso(in isoPosition, out Vector2D position2D);
            IndexAt(in position2D, out index);
        }

        public void Position2DAtIso(in Vector2D isoPosition, out Vector2D position2D)
        {
            position2D = isoPosition;
            // Removes the one-tile X shift added by PositionIsoAt2D before applying the inverse
            // transform.
            position2D.X -= TileSize;
            IsoMath.FromIso(position2D, out position2D);
        }

        public void PositionIsoAt2D(in Vector2D position2D, out Vector2D isoPosition)
        {
            IsoMath.ToIso(in position2D, out isoPosition);
            isoPosition.X += TileSize;
        }
    }
}
