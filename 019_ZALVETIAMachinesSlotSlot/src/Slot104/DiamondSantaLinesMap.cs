/*
 * Maps reel cells and line polylines to screen coordinates from the reels config. Reel left edges
 * are precomputed as multiples of the symbol width. Cell centres add the slot position plus half a
 * symbol size. Start and end points snap a polyline's first or last vertex to the centre of its
 * row, at the left edge of the first reel or the right edge of the last, and the direction flag
 * swaps them.
 */
using Evtero;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using Evtero.Graphics.Primitives;

namespace ZALVETIA.Machines.Slot.Slot.Slot104
{
    internal class DiamondSantaLinesMap
    {
        private readonly IReelsConfig _config;
        private readonly float[] _x;
        private readonly Vector2D _offset;

        public DiamondSantaLinesMap(IReelsConfig config)
        {
            _config = config;
            // Slot origin plus half a symbol; with symbol 100x80 and slot at (10,20) this is
            // (60,60).
            _offset = config.SlotPosition + (config.SymbolSize / 2);

            _x = new float[config.ReelCount];
            for (int i = 0; i < _x.Length; i++)
            {
                _x[i] = config.SymbolSize.X * i;
            }
        }

        public Vector2D GetPosition(ColoringLine line)
        {
            // Uses only the first vertex of the coloring line, shifted by the same centre offset
            // as cells.
            return line.Line.Vertices[0].Position + _offset;
        }

        /// <summary>
        /// Calculates center point of an certain icon.
        /// </summary>
        /// <param name="icon">Onject with reel/line of icon.</param>
        /// <returns>Result vector.</returns>
        public Vector2D GetPosition(IconIndex icon)
        {
            return new Vector2D(icon.Reel * _config.SymbolSize.X, icon.Line * _config.SymbolSize.Y) + _offset;
        }

        public Vector2D GetStartPosition(Polyline line, bool direction = true)
        {
            return direction ? GetStart(line): GetEnd(line);
        }

        public Vector2D GetEndPosition(Polyline line, bool direction = true)
        {
            return direction ? GetEnd(line): GetStart(line);
        }

        private Vector2D GetStart(Polyline line)
        {
            var x = _x[0];
            // Truncating division picks the row: a vertex y of 130 with symbol height 80 is row 1,
            // so y = 80 + 40 = 120 before the slot offset.
            var y = (int)(line.Vertices[0].Position.Y / _config.SymbolSize.Y) * _config.SymbolSize.Y + _config.SymbolSize.Y / 2;

            return new Vector2D(x, y) + _config.SlotPosition;
        }

        private Vector2D GetEnd(Polyline line)
        {
            // Right edge of the last reel: its left edge plus one symbol width.
            var x = _x[_x.Length - 1] + _config.SymbolSize.X;
            var y = (int)(line.Vertices[line.Vertices.Length - 1].Position.Y / _config.SymbolSize.Y) * _config.SymbolSize.Y + _config.SymbolSize.Y / 2;

            return new Vector2D(x, y) + _config.SlotPosition;
        }

        /// <summary>
        /// Finds where a polyline crosses the centre of a reel, snapped to a row centre. Every
        /// fourth vertex starts a segment, and the last segment ends at the final vertex; with 9
        /// vertices, segmentsCount is 3 and the segments run v0 to v4 and v4 to v8.
        /// </summary>
        public Vector2D GetPosition(int reel, Polyline line)
        {
            var vertices = line.Vertices;
            var segmentsCount = vertices.Length / 4 + 1;
            var x = _x[reel] + _config.SymbolSize.X / 2;
            var y = _config.SymbolSize.Y / 2;

            for (int i = 1; i < segmentsCount; i++)
            {
                var v1 = vertices[(i - 1) * 4].Position;
                var v2 = i < segmentsCount - 1 ? vertices[i * 4].Position : vertices[vertices.Length - 1].Position;

                // Uses the first segment that ends right of the reel centre and runs rightward,
                // and interpolates y linearly on it. If none qualifies, y stays at the centre of
                // row 0.
                if (v2.X > x)
                {
                    var dx = v2.X - v1.X;
                    var dy = v2.Y - v1.Y;
                    if (dx > 0)
                    {
                        y = dy / dx * (x - v1.X) + v1.Y;
                        y = (int)(y / _config.SymbolSize.Y) * _config.SymbolSize.Y + (_config.SymbolSize.Y / 2);
                        break;
                    }
                }
            }

            return (new Vector2D(x, y) + _config.SlotPosition);
        }
    }
}
