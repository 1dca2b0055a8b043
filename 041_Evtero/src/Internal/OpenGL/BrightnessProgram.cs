/*
 * Brightness variant of the base 2D program. It keeps the base attributes and vertex shader, swaps
 * in the shared effects fragment shader, and adds one br uniform written from a single float per
 * draw.
 */
using System.Collections.Generic;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using OpenTK.Graphics.ES20;

namespace Evtero.Internal.OpenGL
{
    internal class BrightnessProgram : OpenGl20BaseProgram
    {
        int _brLocation;

        public BrightnessProgram(OpenGlGraphicsDevice device, ulong defines)
            : base(device, defines)
        {
        }

        protected override void InitializeUniformLocations()
        {
            // The br location is read before the base sets sampler us_0 to unit 0, then kept for
            // SetData.
            var loc0 = GL.GetUniformLocation(Id, "br");
            base.InitializeUniformLocations();
            _brLocation = loc0;
        }

        public override void Capabilities(List<string> capsList)
        {
            base.Capabilities(capsList);
            capsList.Add("BRIGHTNESS");
        }

        public override unsafe void SetData(System.IntPtr data, int count)
        {
            // data points at one float, which is spread over all three channels: 0.25 uploads br =
            // (0.25, 0.25, 0.25).
            var v0 = *(float*)data;
            GL.Uniform3(_brLocation, v0, v0, v0);
        }
        public override string FragmentProgramName => "EffectsShader.glsl";
    }
}
