/*
 * Sets up the occlusion shader pair. It binds position and texture coordinate to attribute indices
 * 0 and 1, looks up the center and edge uniforms, and points the us_0 sampler at texture unit 0.
 * SetData then writes center as a vec2 and edge as a float from an OcclusionParameters block.
 * Define bit 6 adds RENDERTARGET to the caps.
 */
using System;
using System.Collections.Generic;
using Evtero.Graphics.VertexLayout;
using OpenTK.Graphics.ES20;


namespace Evtero.Internal.OpenGL
{
    internal class OcclusionProgram : OpenGlShaderProgram
    {
        private const int VPos = 0;
        private const int VTex = 1;

        private static readonly int[,] Locations = GetLocations();

        private int _lcenter;
        private int _ledge;

        private static int[,] GetLocations()
        {
            // Row 0 maps Position and TextureCoordinate to the indices bound in
            // InitializeAttributeLocations; every other entry stays 0.
            int[,] locs = new int[2, (int)VertexUsage.Count];
            locs[0, (int)VertexUsage.Position] = VPos;
            locs[0, (int)VertexUsage.TextureCoordinate] = VTex;
            return locs;
        }

        public OcclusionProgram(OpenGlGraphicsDevice device, UInt64 defines) : base(device, defines)
        {
        }


        protected override void InitializeAttributeLocations()
        {
            GL.BindAttribLocation(Id, VPos, "av_Pos");
            GL.BindAttribLocation(Id, VTex, "av_TexCoord");
        }

        protected override int ProjectionLocation()
        {
            return GL.GetUniformLocation(Id, "uv_Projection");
        }

        protected override int BiasLocation()
        {
            return GL.GetUniformLocation(Id, "bias");
        }

        public override int VertexElementLocation(int slot, VertexUsage usage)
        {
            return Locations[slot, (int)usage];
        }

        public override void Capabilities(List<string> capsList)
        {
            base.Capabilities(capsList);

            if ((Defines & (1ul << 6)) != 0)
                capsList.Add("RENDERTARGET");
        }

        /// <summary>
        /// data is an OcclusionParameters.
        /// </summary>
        public override unsafe void SetData(IntPtr data, int count)
        {
            // count is not checked, so data must point to a whole OcclusionParameters.
            var p = (Graphics.OcclusionParameters*)data;
            GL.Uniform2(_lcenter, p->Center.X, p->Center.Y);
            GL.Uniform1(_ledge, p->Edge);
        }

        public override string VertexProgramName => "OcclusionVertexShader.glsl";

        public override string FragmentProgramName => "OcclusionPixelShader.glsl";


        protected override void InitializeUniformLocations()
        {
            _lcenter = GL.GetUniformLocation(Id, "center");
            _ledge = GL.GetUniformLocation(Id, "edge");

            var tabUniforms = GL.GetUniformLocation(Id, "us_0");
            // Uniform1 writes to the program in use, so program Id must be bound when this runs.
            GL.Uniform1(tabUniforms, 0);
        }
    }
}
