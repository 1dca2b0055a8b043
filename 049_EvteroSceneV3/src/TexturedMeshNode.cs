/*
 * Fixes the generic textured mesh node to ushort indices, VertexPosition2DTexture vertices,
 * PosInterpolator, UvInterpolator and PosTextureMeshRenderer, passing the game and content manager
 * straight through.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Renderers;

namespace Evtero.Scene.V3
{
    public class TexturedMeshNode : TexturedMeshNode<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureMeshRenderer>
    {
        public TexturedMeshNode(Game game, IContentManager manager)
            : base(game, manager)
        {
        }
    }
}
