/*
 * A program object that compiles nothing: both program names are empty strings, the context hooks
 * are empty and SetData discards its input.
 */
using System;

namespace Evtero.Graphics.NullGraphics
{
    class NullDefaultProgram : AbstractProgram
    {
        /// <summary>
        /// Takes the concrete NullGraphicsDevice, so only that device type can build it.
        /// </summary>
        public NullDefaultProgram(NullGraphicsDevice device, ulong defines)
            : base(device, defines)
        {
        }

        protected override void OnContextLost()
        {
        }

        protected override void OnContextReady()
        {
        }

        public override string VertexProgramName => string.Empty;

        public override string FragmentProgramName => string.Empty;

        public override void SetData(IntPtr data, int count)
        {
        }
    }
}
