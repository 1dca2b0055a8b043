/*
 * Holds one attribute object for each vertex attribute index 0 to 7, each made by a factory, and
 * switches them on and off. The Ex subclass remembers which indices are enabled as a bit mask, so
 * Switch only touches indices whose state changes, and DisableAll clears that mask.
 */
using System.Runtime.CompilerServices;
using Evtero.Graphics;
using Evtero.Graphics.Buffers;

namespace Evtero.Internal.OpenGL
{
    public class OpenGlVertexAttributeArray
    {
        protected const int MaxVertexArrayAttributes = 8;
        public readonly OpenGlAbstractVertexAttribute[] VertexAttributes;

        public OpenGlVertexAttributeArray(IOpenGlVertexAttributeFactory factory)
        {
            VertexAttributes = new OpenGlAbstractVertexAttribute[MaxVertexArrayAttributes];

            // Indices 0 to 7 cover every attribute index bound by the programs in this namespace.
            for (var a = 0; a < MaxVertexArrayAttributes; a++)
            {
                VertexAttributes[a] = factory.CreateVertexAttribute(a);
            }
        }

        public virtual void DisableAll()
        {
            for (var a = 0; a < VertexAttributes.Length; a++)
            {
                // The null-conditional call lets a factory return null for an index without
                // failing here.
                VertexAttributes[a]?.Disable();
            }
        }
    }

    public class OpenGlVertexAttributeArrayEx : OpenGlVertexAttributeArray
    {
        private int _mask;

        public OpenGlVertexAttributeArrayEx(IOpenGlVertexAttributeFactory factory) : base(factory)
        {
        }

        public void Switch(int mask)
        {
            // Bit i stands for attribute i. With an old mask of 0101 and a new one of 0110, the
            // disable bits are 0001 and the enable bits 0010, so attribute 0 goes off, attribute 1
            // comes on and attribute 2 is left alone.
            var changedBits = ~mask & _mask;
            var enable = mask & ~_mask;

            // The loop runs only when some bit changes. It acts on bits 0 to 7, while _mask keeps
            // the whole value.
            if ((changedBits | enable) > 0)
            {
                for (var a = 0; a < MaxVertexArrayAttributes; a++)
                {
                    if ((changedBits & 1) != 0)
                        VertexAttributes[a].Disable();

                    if ((enable & 1) != 0)
                        VertexAttributes[a].Enable();

                    changedBits >>= 1;
                    enable >>= 1;
                }
            }

            _mask = mask;
        }

        public override void DisableAll()
        {
            // Resetting the mask along with the GL state means the next Switch enables every bit
            // it asks for.
            _mask = 0;
            base.DisableAll();
        }
    }
}
