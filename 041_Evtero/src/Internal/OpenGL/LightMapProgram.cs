/*
 * Drives the light-map shader pair, which uses only a plain layout of position and texture
 * coordinate. InitializeUniformLocations caches seven uniform locations and fixes sampler us_0 to
 * unit 0. SetData then copies one LightMapParameters block into those uniforms for each draw.
 * Capabilities adds R1 to R3 and RENDERTARGET according to the Defines bits.
 */
using System.Collections.Generic;
using Evtero.Graphics;
using OpenTK.Graphics.ES20;

namespace Evtero.Internal.OpenGL
{
    internal class LightMapProgram : OpenGlShaderProgram
    {
        //locations: 0-pos, 1-tex
        private const int VPos = 0;
        private const int VTex = 1;

        /// <summary>
        /// Only row 0, the plain layout, is filled, since this program binds no instance
        /// attributes.
        /// </summary>
        private static int[,] GetLocations()
        {
            //we keep simple Locations arrays because it's theerotically possible to have program for both
            //vertex styles
            var a = new int[2, 5];

            //locations for simple vertex buffer
            a[0,(int)Graphics.VertexLayout.VertexUsage.Position] = VPos;
            a[0, (int)Graphics.VertexLayout.VertexUsage.TextureCoordinate] = VTex;
            return a;
        }

        public LightMapProgram(OpenGlGraphicsDevice device, ulong defines) : base(device, defines)
        {
        }

        /// <summary>
        /// data is a LightMapParameters.
        /// </summary>
        public override unsafe void SetData(System.IntPtr data, int count)
        {
            // The struct is read in place through the pointer, so data must point at a full
            // LightMapParameters for the whole call. Every field is written on every call, with no
            // define gating.
            var p = (LightMapParameters*)data;
            GL.Uniform2(_lcenter, p->Center.X, p->Center.Y);
            GL.Uniform1(_linvLength, p->InvLength);
            GL.Uniform4(_ldiffuseColor, p->DiffuseColor.R, p->DiffuseColor.G, p->DiffuseColor.B, p->DiffuseColor.A);
            GL.Uniform4(_lambientColor, p->AmbientColor.R, p->AmbientColor.G, p->AmbientColor.B, p->AmbientColor.A);
            GL.Uniform1(_linvWidth, p->InvWidth);
            // BlurMultiplier feeds the shader's blurDepth uniform.
            GL.Uniform1(_lblurDepth, p->BlurMultiplier);
            GL.Uniform2(_lspotSize, p->SpotSize.X, p->SpotSize.Y);
        }

        public override string VertexProgramName => "LightMapVertexShader.glsl";
        public override string FragmentProgramName => "LightMapPixelShader.glsl";

        protected override void InitializeAttributeLocations()
        {
            // Both attributes are bound in every variant, and the bindings take effect at the next
            // link.
            GL.BindAttribLocation(Id, VPos, "av_Pos");
            GL.BindAttribLocation(Id, VTex, "av_TexCoord");
        }

        private static readonly int[,] Locations = GetLocations();

        protected override int ProjectionLocation()
        {
            return GL.GetUniformLocation(Id, "uv_Projection");
        }

        protected override int BiasLocation()
        {
            return GL.GetUniformLocation(Id, "bias");
        }

        public override int VertexElementLocation(int slot, Graphics.VertexLayout.VertexUsage usage)
        {
            return Locations[slot, (int)usage];
        }

        public override void Capabilities(List<string> capsList)
        {
            base.Capabilities(capsList);
            // Only the first three radius bits are mapped here, to R1 to R3; higher radius bits
            // add no name for this program.
            if ((Defines & Shader.DefineRadius1) != 0)
                capsList.Add("R1");
            if ((Defines & Shader.DefineRadius2) != 0)
                capsList.Add("R2");
            if ((Defines & Shader.DefineRadius3) != 0)
                capsList.Add("R3");
            if ((Defines & Shader.DefineRenderTarget) != 0)
                capsList.Add("RENDERTARGET");
        }

        /// <summary>
        /// Locations cached by InitializeUniformLocations and reused by every SetData call.
        /// </summary>
        int _lcenter, _linvLength, _ldiffuseColor, _lambientColor, _linvWidth, _lblurDepth, _lspotSize;

        protected override void InitializeUniformLocations()
        {
            // Each lookup yields -1 if the shader has no active uniform of that name, and GL
            // ignores writes to -1.
            _lcenter = GL.GetUniformLocation( Id, "center");
            _linvLength = GL.GetUniformLocation( Id, "invLength");
            _ldiffuseColor = GL.GetUniformLocation( Id, "diffuseColor");
            _lambientColor = GL.GetUniformLocation( Id, "ambientColor");
            _linvWidth = GL.GetUniformLocation( Id, "invWidth");
            _lblurDepth = GL.GetUniformLocation( Id, "blurDepth");
            _lspotSize = GL.GetUniformLocation( Id, "spotSize");

            // Ties sampler us_0 to unit 0. glUniform writes to the current program, so this
            // program must be in use here.
            var loc0 = GL.GetUniformLocation(Id, "us_0");
            GL.Uniform1(loc0, 0);
        }
    }
}
