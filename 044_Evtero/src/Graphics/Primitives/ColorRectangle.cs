/*
 * Builds a four-vertex rectangle mesh with one color per corner, either given directly or derived
 * from a two-color gradient at an angle. SetGradient takes the cosine and sine of the angle and
 * reads their sign bits to pick a quadrant. The quadrant decides which two opposite corners
 * receive the source and destination colors, and CalculateColorsForFirstQuadrant blends the colors
 * for the two remaining corners. SetParameters then writes the corner positions first and the
 * colors second.
 */
using MathHelper = Evtero.Utils.MathHelper;

namespace Evtero.Graphics.Primitives
{
    public class ColorRectangle : Mesh<ushort, VertexPosition2DColor>
    {
        /// <summary>
        /// The top two bits hold the sign bits that GetQuadrant extracts: bit 31 for the cosine and
        /// bit 30 for the sine.
        /// </summary>
        private enum Quadrant : uint
        {
            First = 0b00u << 30,
            Second = 0b10u << 30,
            Fourth = 0b01u << 30,
            Third = 0b11u << 30,
        }

        /// <summary>
        /// Width is read from vertex 3 and written to the two vertices on the edge at x = width;
        /// colors are left unchanged.
        /// </summary>
        public float Width
        {
            get => Vertices[3].Position.X;
            set
            {
                Vertices[2].Position.X = value;
                Vertices[3].Position.X = value;
            }
        }

        /// <summary>
        /// Vertices 0 and 3 form the edge at y = height, so only those two move.
        /// </summary>
        public float Height
        {
            get => Vertices[3].Position.Y;
            set
            {
                Vertices[0].Position.Y = value;
                Vertices[3].Position.Y = value;
            }
        }

        public ColorRectangle(float width, float height, Color sourceColor, Color destinationColor, float angle) : this()
        {
            SetGradient(width, height, sourceColor, destinationColor, angle);
        }

        /// <summary>
        /// The color arguments run clockwise from the upper left. SetParameters takes upper left,
        /// upper right, lower left, lower right, hence the reordered call.
        /// </summary>
        public ColorRectangle(float width, float height, Color leftUpperColor, Color rightUpperColor, Color rightLowerColor, Color leftLowerColor) : this()
        {
            SetParameters(width, height, leftUpperColor, rightUpperColor, leftLowerColor, rightLowerColor);
        }

        /// <summary>
        /// Only the indices are filled here. The vertices stay at their default values until
        /// SetParameters or SetGradient runs.
        /// </summary>
        protected ColorRectangle() : base(PrimitiveType.TriangleList, Buffers.IndexSize.UnsignedShort, VertexLayout.LayoutPosition2DColor.Description, new ushort[6], new VertexPosition2DColor[4])
        {
            Buffers.QuadIndicesGenerator.Generate(Indices);
        }

        public void SetGradient(float width, float height, Color sourceColor, Color destinationColor, float angle)
        {
            MathHelper.CosSin(angle, out float cos, out float sin);
            // The out locals declared in the first case are in scope for the whole switch block,
            // so later cases reuse them, and their names need not match the corners they end up
            // on. Source and destination go to opposite corners: first quadrant lower left to
            // upper right, second upper left to lower right, third upper right to lower left,
            // fourth lower right to upper left.
            switch (GetQuadrant(cos, sin))
            {
                case Quadrant.First:
                    CalculateColorsForFirstQuadrant(width, height, ref sourceColor, ref destinationColor, cos, sin, out Color leftUpperColor, out Color rightLowerColor);
                    SetParameters(width, height, leftUpperColor, destinationColor, sourceColor, rightLowerColor);
                    break;
                case Quadrant.Second:
                    // Negating the negative cosine keeps both terms positive. In the third
                    // quadrant both stay negative, which gives the same ratios because the signs
                    // cancel in the division.
                    CalculateColorsForFirstQuadrant(width, height, ref sourceColor, ref destinationColor, -cos, sin, out rightLowerColor, out leftUpperColor);
                    SetParameters(width, height, sourceColor, leftUpperColor, rightLowerColor, destinationColor);
                    break;
                case Quadrant.Third:
                    CalculateColorsForFirstQuadrant(width, height, ref sourceColor, ref destinationColor, cos, sin, out leftUpperColor, out rightLowerColor);
                    SetParameters(width, height, rightLowerColor, sourceColor, destinationColor, leftUpperColor);
                    break;
                case Quadrant.Fourth:
                    CalculateColorsForFirstQuadrant(width, height, ref sourceColor, ref destinationColor, cos, -sin, out rightLowerColor, out leftUpperColor);
                    SetParameters(width, height, destinationColor, rightLowerColor, leftUpperColor, sourceColor);
                    break;
            }
        }

        /// <summary>
        /// The fractions are height*cos/(height*cos + width*sin) and width*sin/(height*cos +
        /// width*sin), and they always add up to one. For example, width 200, height 100 and angle
        /// 0 give cos 1 and sin 0, so the fractions are 1 and 0. With width and height both zero
        /// the division produces NaN.
        /// </summary>
        private static void CalculateColorsForFirstQuadrant(float width, float height, ref Color sourceColor, ref Color destinationColor, float cos, float sin, out Color leftUpperColor, out Color rightLowerColor)
        {
            float y = height * cos;
            float x = width * sin;
            float denom = 1f / (y + x);
            Color.LinearInterpolation(ref sourceColor, ref destinationColor, y * denom, out leftUpperColor);
            Color.LinearInterpolation(ref sourceColor, ref destinationColor, x * denom, out rightLowerColor);
        }

        /// <summary>
        /// Shift binds tighter than OR, so only the sine bit moves down to bit 30. A negative zero
        /// has its sign bit set, so it counts as negative here.
        /// </summary>
        private static unsafe Quadrant GetQuadrant(float cos, float sin) => (Quadrant)((*(uint*)&cos & (0x1UL << 31)) | (*(uint*)&sin & (0x1UL << 31)) >> 1);

        public void SetParameters(float width, float height, Color leftUpperColor, Color rightUpperColor, Color leftLowerColor, Color rightLowerColor)
        {
            // Vertex 1 at the origin receives the upper-left color, so "upper" means y = 0 in this
            // layout.
            Vertices[0].Position = new Vector2D(0, height);
            Vertices[1].Position = new Vector2D(0, 0);
            Vertices[2].Position = new Vector2D(width, 0);
            Vertices[3].Position = new Vector2D(width, height);
            SetColors(leftUpperColor, rightUpperColor, leftLowerColor, rightLowerColor);
        }

        public void SetColor(Color color)
        {
            SetColors(color, color, color, color);
        }

        public void SetColors(Color leftUpperColor, Color rightUpperColor, Color leftLowerColor, Color rightLowerColor)
        {
            Vertices[0].Color = leftLowerColor;
            Vertices[1].Color = leftUpperColor;
            Vertices[2].Color = rightUpperColor;
            Vertices[3].Color = rightLowerColor;
        }
    }
}
