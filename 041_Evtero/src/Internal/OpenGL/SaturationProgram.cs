/*
 * Feeds the saturation pass of the shared effects shader: SetData reads one float and derives the
 * luma weights scaled by one minus that saturation.
 */
using System;
using System.Collections.Generic;


namespace Evtero.Internal.OpenGL
{
    internal class SaturationProgram : OpenGl20BaseProgram
    {
        private int _yconvLocation;
        private int _satLocation;

        public SaturationProgram(OpenGlGraphicsDevice device, ulong defines) : base(device, defines)
        {
        }

        public override unsafe void SetData(IntPtr data, int count)
        {
            float saturation = *(float*)data;

            var scale = Vector3D.Zero;
            // Example: saturation 0 gives (0.299, 0.587, 0.114), the full grey weights, saturation
            // 1 gives (0, 0, 0), and 0.5 gives half of each weight.
            scale.X = .299f * (1.0f - saturation);
            scale.Y = .587f * (1.0f - saturation);
            scale.Z = .114f * (1.0f - saturation);

            OpenTK.Graphics.ES20.GL.Uniform1(_satLocation, saturation);
            // Passes the vector by address as three floats, so Vector3D must hold X, Y and Z one
            // after another.
            OpenTK.Graphics.ES20.GL.Uniform3(_yconvLocation, 1, (float*)&scale);
        }

        protected override void InitializeUniformLocations()
        {
            _yconvLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "yconv");
            _satLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "sat");

            base.InitializeUniformLocations();
        }


        public override void Capabilities(List<string> capsList)
        {
            base.Capabilities(capsList);

            // SATURATION is always added, with no define bit needed.
            capsList.Add("SATURATION");
        }


        public override string FragmentProgramName => "EffectsShader.glsl";
    }
}
