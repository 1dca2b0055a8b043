/*
 * Hue variant of the base 2D program using the shared effects fragment shader. SetData reads one
 * float and uploads a 3x3 colour matrix built from it to the hue uniform.
 */
using System;
using System.Collections.Generic;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using OpenTK.Graphics.ES20;

namespace Evtero.Internal.OpenGL
{
    internal class HueProgram : OpenGl20BaseProgram
    {
        int _mtxLocation;

        public HueProgram(OpenGlGraphicsDevice device, ulong defines)
            : base(device, defines)
        {
        }

        protected override void InitializeUniformLocations()
        {
            var loc0 = GL.GetUniformLocation(Id, "hue");
            _mtxLocation = loc0;
            base.InitializeUniformLocations();
        }

        public override void Capabilities(List<string> capsList)
        {
            base.Capabilities(capsList);
            capsList.Add("HUE");
        }

        public override unsafe void SetData(System.IntPtr data, int count)
        {
            var v0 = *(float*)data;
            // The two other factors are passed as 1. The default program's colour-adjust path
            // fills the same arguments with saturation and contrast.
            Hue.CreateHueTransformFlashColorSpace(v0, 1f, 1f, out var mtx);
            // Writes one matrix, untransposed, read directly from the struct's memory, so its nine
            // floats are taken in GL's column order.
            GL.UniformMatrix3(_mtxLocation, 1, false, (float*)&mtx);
        }
        public override string FragmentProgramName => "EffectsShader.glsl";
    }
}
