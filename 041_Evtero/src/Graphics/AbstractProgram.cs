using System;
using System.Collections.Generic;

namespace Evtero.Graphics
{
    /// <summary>
    /// A shader program variant: its define bits pick the shader features, and each device gives
    /// it its own names, uniform upload and capability list.
    /// </summary>
    public abstract class AbstractProgram : GraphicsObject
    {
        public readonly ulong Defines;

        protected AbstractProgram(IGraphicsDevice device, ulong defines) : base(device)
        {
            Defines = defines;
        }

        public abstract string VertexProgramName { get; }

        public abstract string FragmentProgramName { get; }

        /// <summary>
        /// Uploads an effect's parameter block (count bytes at data) into the program's uniforms.
        /// </summary>
        public abstract void SetData(IntPtr data, int count);

        /// <summary>
        /// Adds the shader source defines that this program's define bits turn on.
        /// </summary>
        public virtual void Capabilities(List<string> capsList)
        {
        }
    }
}
