/*
 * Wraps a vertex attribute location. It enables or disables the attribute's array while
 * remembering that state, and points the attribute at data inside the bound vertex buffer. The
 * instanced variant also sets a divisor from the step value, while the plain variant ignores step.
 */
using Evtero.Internal.OpenGL.Extensions;
using OpenTK.Graphics.ES20;
using System;

namespace Evtero.Internal.OpenGL
{
    public abstract class OpenGlAbstractVertexAttribute
    {
        public readonly int Location;

        public abstract void Set(OpenGlInputElement element, int stride, int step);

        protected OpenGlAbstractVertexAttribute(int location)
        {
            Location = location;
        }

        /// <summary>
        /// Whether the attribute's array was last enabled (and not disabled since).
        /// </summary>
        public bool IsEnabled { get; private set; }

        public void Enable()
        {
            GL.EnableVertexAttribArray(Location);
            IsEnabled = true;
        }

        public void Disable()
        {
            GL.DisableVertexAttribArray(Location);
            IsEnabled = false;
        }
    }

    internal class OpenGlVertexAttribute : OpenGlAbstractVertexAttribute
    {
        public OpenGlVertexAttribute(int location) : base(location) { }

        public override void Set(OpenGlInputElement element, int stride, int step)
        {
            // element.Offset is passed as a pointer value, which GL reads as a byte offset into
            // the buffer bound to ArrayBuffer.
            GL.VertexAttribPointer(
                Location,
                element.Size,
                element.Type,
                element.Normalized,
                stride,
                new IntPtr(element.Offset));
        }
    }

    internal class OpenGlInstancedVertexAttribute : OpenGlAbstractVertexAttribute
    {
        private readonly IGlInstancedArrays _instancedArrays;

        public OpenGlInstancedVertexAttribute(int location, IGlInstancedArrays instancedArrays)
            : base(location)
        {
            _instancedArrays = instancedArrays;
        }

        public override void Set(OpenGlInputElement element, int stride, int step)
        {
            GL.VertexAttribPointer(
                Location,
                element.Size,
                element.Type,
                element.Normalized,
                stride,
                new IntPtr(element.Offset));
            // A step of 0 advances the attribute once per vertex. A step of N advances it once
            // every N instances.
            _instancedArrays.VertexAttribDivisor(Location, step);
        }
    }
}
