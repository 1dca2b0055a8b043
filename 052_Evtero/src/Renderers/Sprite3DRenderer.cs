/*
 * Draws the current Frame of a sprite sheet as one textured quad in 3D space, through the given
 * transform and colour. Nothing is drawn while no sheet is set.
 */
using Evtero.Graphics.Batching;
using Evtero.Sprite;

namespace Evtero.Renderers
{
    public class Sprite3DRenderer
    {
        public SpriteFrameSheet SpriteFrameSheet;
        public int Frame;

        public void Draw(Matrix4D transform, Color color, QuadBatch3D quadBatch)
        {
            if (SpriteFrameSheet != null)
            {
                // Frame indexes FrameArray directly, so it must lie within the array.
                SpriteFrame frame = SpriteFrameSheet.FrameArray[Frame];
                quadBatch.BeginBatch(SpriteFrameSheet.Texture);
                quadBatch.AddQuad(frame.RenderQuad, transform, color);
            }
        }
    }
}
