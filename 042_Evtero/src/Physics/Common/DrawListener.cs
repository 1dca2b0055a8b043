/*
 * Serves as the base for debug drawing. Subclasses supply the drawing primitives, and callers
 * choose what gets drawn through a bitmask of the Bit constants kept in DrawFlags. The mask starts
 * at 0. It can be replaced, read, extended or reduced, and each of those changes touches only the
 * bits passed in.
 */
namespace Evtero.Physics.Common
{

    public abstract class DrawListener
    {
        /// <summary>
        /// Each constant is a separate bit, so they combine with OR: ShapeBit | AabbBit gives
        /// 0x0005.
        /// </summary>
        public const int ShapeBit = 0x0001;
        public const int JointBit = 0x0002;
        public const int AabbBit = 0x0004;
        public const int PairBit = 0x0008;
        public const int CenterOfMassBit = 0x0010;

        protected uint DrawFlags;

        protected DrawListener()
        {
            DrawFlags = 0;
        }

        public void SetFlags(uint flags)
        {
            DrawFlags = flags;
        }

        public uint GetFlags()
        {
            return DrawFlags;
        }

        /// <summary>
        /// Turns on the given bits and leaves the others as they are.
        /// </summary>
        public void AppendFlags(uint flags)
        {
            DrawFlags |= flags;
        }

        /// <summary>
        /// Turns off only the given bits. For example, 0x0005 with 0x0004 cleared leaves 0x0001.
        /// </summary>
        public void ClearFlags(uint flags)
        {
            DrawFlags &= ~flags;
        }

        public abstract void DrawPolygon(Vector2D[] vertices, int vertexCount, ref ColorF color);

        public abstract void DrawSolidPolygon(Vector2D[] vertices, int vertexCount, ref ColorF color);

        public abstract void DrawCircle(ref Vector2D center, float radius, ref ColorF color);

        public abstract void DrawSolidCircle(ref Vector2D center, float radius, ref Vector2D axis, ref ColorF color);

        public abstract void DrawSegment(ref Vector2D p1, ref Vector2D p2, ref ColorF color);

        public abstract void DrawTransform(ref Transform2D xf);

        public abstract void DrawPoint(ref Vector2D p, float size, ref ColorF color);
    }

}
