using System;
using System.Collections.Generic;
using Evtero.Graphics.VertexLayout;

namespace Evtero.Graphics
{
    /// <summary>
    /// A shader program variant: its define bits pick the shader features, and each device gives
    /// it its own names, uniform upload and capability list.
    /// </summary>
    public abstract class AbstractProgram : GraphicsObject
    {
        public readonly ulong Defines;

        private readonly Dictionary<LayoutDescription, InputLayout> _inputLayouts =
            new Dictionary<LayoutDescription, InputLayout>();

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

        /// <summary>
        /// The binding of a vertex layout to this program, made at its first use and kept.
        /// </summary>
        public InputLayout GetInputLayout(LayoutDescription description)
        {
            if (!_inputLayouts.TryGetValue(description, out var layout))
            {
                layout = GraphicsDevice.CreateInputLayout(description, this);
                _inputLayouts.Add(description, layout);
            }
            return layout;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var layout in _inputLayouts.Values)
                    layout.Dispose();
                _inputLayouts.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
