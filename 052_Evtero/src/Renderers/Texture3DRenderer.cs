/*
 * Draws a texture, or a sub-rectangle of it, as one quad in a 3D quad batch using a 4×4 transform.
 * Nothing is drawn while Texture is null.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;

namespace Evtero.Renderers
{
    public class Texture3DRenderer
    {
        public Texture2D Texture;

        public Rectangle SourceFrame;

        public Vector2D SourceOffset
        {
            get { return new Vector2D(SourceFrame.X, SourceFrame.Y); }
            set
            {
                // The cast truncates toward zero, so fractional offsets are dropped.
                SourceFrame.X = (int)value.X;
                SourceFrame.Y = (int)value.Y;
            }
        }

        public Size SourceDimension
        {
            get { return new Size(SourceFrame.Width, SourceFrame.Height); }
            set
            {
                SourceFrame.Width = value.Width;
                SourceFrame.Height = value.Height;
            }
        }

        public void Draw(Matrix4D transform, Color color, QuadBatch3D quadBatch)
        {
            if (Texture != null)
            {
                var sourceFrame = SourceFrame;

                // An all-zero SourceFrame means the whole texture.
                if (Rectangle.IsValueZero(ref sourceFrame))
                {
                    sourceFrame.X = 0;
                    sourceFrame.Y = 0;
                    sourceFrame.Width = Texture.Width;
                    sourceFrame.Height = Texture.Height;
                }

                // The batch is opened for exactly one quad, matching the single AddTexture call
                // below.
                quadBatch.BeginBatch(Texture, 1);
                quadBatch.AddTexture(Texture, sourceFrame, transform, color);
            }
        }
    }
}
