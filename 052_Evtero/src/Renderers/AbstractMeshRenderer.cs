/*
 * Base for mesh renderers, holding only the texture they draw with.
 */
using Evtero.Graphics;

namespace Evtero.Renderers
{
    public abstract class AbstractMeshRenderer
    {
        public Texture2D Texture;
    }
}
