/*
 * Two factories for the attribute array. One creates a plain vertex attribute for each index; the
 * other creates instanced attributes that all share the IGlInstancedArrays object given at
 * construction.
 */
using Evtero.Graphics.Buffers;
using Evtero.Internal.OpenGL.Extensions;

namespace Evtero.Internal.OpenGL
{
    internal class OpenGlVertexAttributeFactory : IOpenGlVertexAttributeFactory
    {
        public OpenGlAbstractVertexAttribute CreateVertexAttribute(int location)
        {
            return new OpenGlVertexAttribute(location);
        }
    }

    internal class OpenGlInstancedVertexAttributeFactory : IOpenGlVertexAttributeFactory
    {
        private readonly IGlInstancedArrays _instancedArrays;

        public OpenGlInstancedVertexAttributeFactory(IGlInstancedArrays instancedArrays)
        {
            _instancedArrays = instancedArrays;
        }

        public OpenGlAbstractVertexAttribute CreateVertexAttribute(int location)
        {
            return new OpenGlInstancedVertexAttribute(location, _instancedArrays);
        }
    }
}
