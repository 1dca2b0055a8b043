/*
 * Contrast variant of the base 2D program using the shared effects fragment shader. Per draw it
 * uploads the contrast factor to ctr and a middle value derived from that factor to the three
 * channels of middle.
 */
using System.Collections.Generic;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using OpenTK.Graphics.ES20;

namespace Evtero.Internal.OpenGL
{
    internal class ContrastProgram : OpenGl20BaseProgram
    {
        int _ctrLocation;
        int _middleLocation;

        public ContrastProgram(OpenGlGraphicsDevice device, ulong defines)
            : base(device, defines)
        {
        }

        protected override void InitializeUniformLocations()
        {
            var loc0 = GL.GetUniformLocation(Id, "ctr");
            _ctrLocation = loc0;
            _middleLocation = GL.GetUniformLocation(Id, "middle");
            base.InitializeUniformLocations();
        }

        public override void Capabilities(List<string> capsList)
        {
            base.Capabilities(capsList);
            capsList.Add("CONTRAST");
        }

        public override unsafe void SetData(System.IntPtr data, int count)
        {
            // data points at one float, the contrast. Contrast.FlashMiddlePoint turns it into the
            // middle value, which is copied into all three channels.
            var v0 = *(float*)data;
            var middle = Contrast.FlashMiddlePoint(v0);
            GL.Uniform3(_middleLocation, middle, middle, middle);
            GL.Uniform1(_ctrLocation, v0);
        }
        public override string FragmentProgramName => "EffectsShader.glsl";
    }
}
