/*
 * Describes vertex formats: a layout lists its buffer slots, each with a stride, a step rate and
 * elements, plus the program define bits those attributes need and a type number. The seven
 * built-in layouts set their numbers 0 to 6 through the internal constructor. A layout made
 * through the public constructor takes the next number from a shared counter that starts at 7, so
 * the built-in layouts and the counter's numbers stay apart, with no gaps.
 */
using System.Threading;

namespace Evtero.Graphics.VertexLayout
{
    /// <summary>
    /// The vertex streams a draw reads (one SlotDescription a bound buffer) and the program
    /// define bits those attributes need. Every layout gets its own IntType, a dense index that
    /// render buffers are kept under; the engine's own vertex layouts take the first ones.
    /// </summary>
    public class LayoutDescription
    {
        /// <summary>
        /// Must equal the number of built-in layouts below: a higher value leaves a gap in the
        /// numbers, a lower one gives a new layout a number a built-in layout already has.
        /// </summary>
        private const int StandardCount = 7;
        /// <summary>
        /// Holds the next free number. Interlocked.Increment returns the new value, so subtracting
        /// one hands out the old one: the first new layout gets 7 and leaves 8 here, even when
        /// layouts are made on several threads.
        /// </summary>
        private static int _count = StandardCount;

        public readonly int IntType;
        public readonly ulong Defines;
        public readonly SlotDescription[] Slots;

        public LayoutDescription(ulong defines, SlotDescription[] slots)
            : this(Interlocked.Increment(ref _count) - 1, defines, slots)
        {
        }

        /// <summary>
        /// Takes the number as given, with no check against the counter.
        /// </summary>
        internal LayoutDescription(int intType, ulong defines, SlotDescription[] slots)
        {
            IntType = intType;
            Defines = defines;
            Slots = slots;
        }

        /// <summary>
        /// How many layouts have an IntType so far.
        /// </summary>
        public static int Count => Volatile.Read(ref _count);

        /// <summary>
        /// Step 0 reads a new element set per vertex and step 1 per instance, as the two slots of
        /// the instanced layout use them.
        /// </summary>
        internal static SlotDescription Slot(int stride, int step, params VertexElement[] elements) =>
            new SlotDescription(stride, step, elements);

        internal static VertexElement Element(int offset, VertexFormat format, VertexUsage usage) =>
            new VertexElement(offset, format, usage);
    }

    public static class LayoutPosition2D
    {
        /// <summary>
        /// Position only: one Vector2D of 8 bytes is the whole stride, and no define bits are
        /// needed.
        /// </summary>
        public static readonly LayoutDescription Description = new LayoutDescription(0, CommonDefines.None,
            new[] { LayoutDescription.Slot(8, 0, LayoutDescription.Element(0, VertexFormat.Vector2D, VertexUsage.Position)) });
    }

    public static class LayoutPosition2DColor
    {
        /// <summary>
        /// Coloring is set because each vertex carries a colour; 8 bytes of position plus 4 of
        /// colour make the 12-byte stride.
        /// </summary>
        public static readonly LayoutDescription Description = new LayoutDescription(1, CommonDefines.Coloring,
            new[] { LayoutDescription.Slot(12, 0,
                LayoutDescription.Element(0, VertexFormat.Vector2D, VertexUsage.Position),
                LayoutDescription.Element(8, VertexFormat.Color, VertexUsage.Color)) });
    }

    public static class LayoutPosition2DTexture
    {
        /// <summary>
        /// The texture coordinate needs no define bit, so the define set is the same as the
        /// position-only layout.
        /// </summary>
        public static readonly LayoutDescription Description = new LayoutDescription(2, CommonDefines.None,
            new[] { LayoutDescription.Slot(16, 0,
                LayoutDescription.Element(0, VertexFormat.Vector2D, VertexUsage.Position),
                LayoutDescription.Element(8, VertexFormat.Vector2D, VertexUsage.TextureCoordinate)) });
    }

    public static class LayoutPosition2DColorTexture
    {
        /// <summary>
        /// Offsets are bytes within one vertex: two 8-byte Vector2D put the colour at 16, and the
        /// stride of 20 leaves 4 bytes for Color.
        /// </summary>
        public static readonly LayoutDescription Description = new LayoutDescription(3, CommonDefines.Coloring,
            new[] { LayoutDescription.Slot(20, 0,
                LayoutDescription.Element(0, VertexFormat.Vector2D, VertexUsage.Position),
                LayoutDescription.Element(8, VertexFormat.Vector2D, VertexUsage.TextureCoordinate),
                LayoutDescription.Element(16, VertexFormat.Color, VertexUsage.Color)) });
    }

    /// <summary>
    /// Float colour, read by the programs as a four-float vector.
    /// </summary>
    public static class LayoutPosition2DColorFTexture
    {
        /// <summary>
        /// A Vector4D colour takes 16 bytes, so the stride grows from 20 to 32.
        /// </summary>
        public static readonly LayoutDescription Description = new LayoutDescription(4, CommonDefines.Coloring,
            new[] { LayoutDescription.Slot(32, 0,
                LayoutDescription.Element(0, VertexFormat.Vector2D, VertexUsage.Position),
                LayoutDescription.Element(8, VertexFormat.Vector2D, VertexUsage.TextureCoordinate),
                LayoutDescription.Element(16, VertexFormat.Vector4D, VertexUsage.Color)) });
    }

    public static class LayoutPosition3DColorTexture
    {
        /// <summary>
        /// A Vector3D position takes 12 bytes, which moves the texture coordinate to 12 and the
        /// colour to 20, for a stride of 24.
        /// </summary>
        public static readonly LayoutDescription Description = new LayoutDescription(5,
            CommonDefines.Coloring | CommonDefines.Position3D,
            new[] { LayoutDescription.Slot(24, 0,
                LayoutDescription.Element(0, VertexFormat.Vector3D, VertexUsage.Position),
                LayoutDescription.Element(12, VertexFormat.Vector2D, VertexUsage.TextureCoordinate),
                LayoutDescription.Element(20, VertexFormat.Color, VertexUsage.Color)) });
    }

    /// <summary>
    /// Instanced quads: slot 0 is the shared unit quad (QuadVertices), slot 1 steps once per
    /// instance and holds its rectangle, texture rectangle, origin, transform and colour.
    /// </summary>
    public static class LayoutPosition2DTransformColorTexture
    {
        /// <summary>
        /// Slot 1 packs 60 bytes per instance: two Vector4D up to 32, the Vector2D origin up to 40,
        /// a 16-byte Matrix2D up to 56, and the 4-byte colour up to 60.
        /// </summary>
        public static readonly LayoutDescription Description = new LayoutDescription(6,
            CommonDefines.Coloring | CommonDefines.Instancing,
            new[]
            {
                LayoutDescription.Slot(16, 0,
                    LayoutDescription.Element(0, VertexFormat.Vector2D, VertexUsage.Position),
                    LayoutDescription.Element(8, VertexFormat.Vector2D, VertexUsage.TextureCoordinate)),
                LayoutDescription.Slot(60, 1,
                    LayoutDescription.Element(0, VertexFormat.Vector4D, VertexUsage.Position),
                    LayoutDescription.Element(16, VertexFormat.Vector4D, VertexUsage.TextureCoordinate),
                    LayoutDescription.Element(32, VertexFormat.Vector2D, VertexUsage.Origin),
                    LayoutDescription.Element(40, VertexFormat.Matrix2D, VertexUsage.Transform),
                    LayoutDescription.Element(56, VertexFormat.Color, VertexUsage.Color))
            });
    }
}
