/*
 * Drives the blur shader pair. It chooses attribute indices for plain and instanced quads and
 * binds those names. It looks up the tap-step uniform and, in the REPLACE variant, the colour and
 * alpha-multiplier uniforms, then writes them from a BlurParameters block on each SetData. The
 * Defines bit mask decides which attributes, uniforms and capability names a compiled variant has,
 * so InitializeAttributeLocations, InitializeUniformLocations, SetData and Capabilities must test
 * the same bits. The blur radius is selected only through the R1 to R7 capability names.
 */
using System.Collections.Generic;
using Evtero.Graphics;
using OpenTK.Graphics.ES20;

namespace Evtero.Internal.OpenGL
{
    internal class BlurProgram : OpenGlShaderProgram
    {
        //locations: 0-pos, 1-tex
        private const int VPos = 0;
        private const int VTex = 1;

        /// <summary>
        /// Instanced-layout indices start at 3 because, under instancing, they are bound alongside
        /// the per-vertex indices 0 and 1 and must not overlap them.
        /// </summary>
        private const int VPosInstance = 3;
        private const int VTexInstance = 4;
        private const int VOriginInstance = 5;
        private const int VTransformInstance = 6;

        /// <summary>
        /// Blur-local define bit, tested against Defines like the Shader constants; it enables the
        /// colour and alpha uniforms and the REPLACE capability name.
        /// </summary>
        private const ulong DefineBlurReplace = 1048576UL;

        /// <summary>
        /// Builds the table VertexElementLocation reads: row 0 is the plain layout, row 1 the
        /// instanced one, and the column is the VertexUsage value. The second dimension is 5, so a
        /// usage whose value is 5 or more throws IndexOutOfRangeException on lookup.
        /// </summary>
        private static int[,] GetLocations()
        {
            //we keep simple Locations arrays because it's theerotically possible to have program for both
            //vertex styles
            var a = new int[2, 5];

            //locations for simple vertex buffer
            a[0,(int)Graphics.VertexLayout.VertexUsage.Position] = VPos;
            // -1 marks that this program has no colour attribute, so callers get -1 for Color in
            // either row.
            a[0, (int)Graphics.VertexLayout.VertexUsage.Color] = -1;
            a[0, (int)Graphics.VertexLayout.VertexUsage.TextureCoordinate] = VTex;
            //locations for instanced vertex buffer
            a[1, (int)Graphics.VertexLayout.VertexUsage.Position] = VPosInstance;
            a[1, (int)Graphics.VertexLayout.VertexUsage.Color] = -1;
            a[1, (int)Graphics.VertexLayout.VertexUsage.TextureCoordinate] = VTexInstance;
            a[1, (int)Graphics.VertexLayout.VertexUsage.BlendIndices] = VOriginInstance;
            a[1, (int)Graphics.VertexLayout.VertexUsage.BlendWeights] = VTransformInstance;
            return a;
        }

        public BlurProgram(OpenGlGraphicsDevice device, ulong defines) : base(device, defines)
        {
        }

        protected override void InitializeAttributeLocations()
        {
            // Bindings only take effect at the next glLinkProgram, so these indices hold only if
            // this runs before the program is linked.
            GL.BindAttribLocation(Id, VPos, "av_Pos");
            GL.BindAttribLocation(Id, VTex, "av_TexCoord");
            // The four instance attributes are bound only in the instancing variant, matching the
            // INSTANCING name that Capabilities emits for the same bit.
            if ((Defines & Shader.DefineInstancing) != 0)
            {
                GL.BindAttribLocation(Id, VPosInstance, "av_PosInstance");
                GL.BindAttribLocation(Id, VTexInstance, "av_TexInstance");
                GL.BindAttribLocation(Id, VOriginInstance, "av_Origin");
                GL.BindAttribLocation(Id, VTransformInstance, "av_Transform");
            }
        }

        /// <summary>
        /// Built once when the type initialises and shared by every BlurProgram instance.
        /// </summary>
        private static readonly int[,] Locations = GetLocations();

        protected override int ProjectionLocation()
        {
            return GL.GetUniformLocation(Id, "uv_Projection");
        }

        protected override int BiasLocation()
        {
            return GL.GetUniformLocation(Id, "bias");
        }

        /// <summary>
        /// This is a plain table lookup: slot 0 selects the plain row, slot 1 the instanced row,
        /// and any other slot throws.
        /// </summary>
        public override int VertexElementLocation(int slot, Graphics.VertexLayout.VertexUsage usage)
        {
            return Locations[slot, (int)usage];
        }

        /// <summary>
        /// data is a BlurParameters: the tap step always, the colour and alpha factor only where
        /// the REPLACE variant has them.
        /// </summary>
        public override unsafe void SetData(System.IntPtr data, int count)
        {
            var parameters = (BlurParameters*)data;
            // v_size is written on every call, since every variant looks it up.
            GL.Uniform2(_lblurSize, parameters->BlurSize.X, parameters->BlurSize.Y);
            // The same bit that gated the lookups in InitializeUniformLocations gates these
            // writes, so _lcolor and _alphaMultiplier are only used after they hold looked-up
            // locations.
            if ((Defines & DefineBlurReplace) != 0)
            {
                GL.Uniform4(_lcolor, parameters->Color.R, parameters->Color.G, parameters->Color.B, parameters->Color.A);
                GL.Uniform1(_alphaMultiplier, parameters->AlphaMultiplier);
            }
        }

        public override string VertexProgramName => "BlurVertexShader.glsl";
        public override string FragmentProgramName => "BlurPixelShader.glsl";

        /// <summary>
        /// Uniform locations cached by InitializeUniformLocations; without the REPLACE bit, _lcolor
        /// and _alphaMultiplier keep their default of 0 and are never written.
        /// </summary>
        int _lblurSize, _lcolor, _alphaMultiplier;

        protected override void InitializeUniformLocations()
        {
            // GetUniformLocation returns -1 when the linked program has no such active uniform,
            // and GL ignores uniform writes to location -1.
            _lblurSize = GL.GetUniformLocation( Id, "v_size");
            if ((Defines & DefineBlurReplace) != 0)
            {
                _lcolor = GL.GetUniformLocation(Id, "incolor");
                _alphaMultiplier = GL.GetUniformLocation(Id, "alphaMultiplier");
            }

            // The sampler us_0 is fixed to texture unit 0 once here. glUniform writes to the
            // program in use, so this program must be current when this runs.
            var loc0 = GL.GetUniformLocation(Id, "us_0");
            GL.Uniform1(loc0, 0);
        }

        public override void Capabilities(List<string> capsList)
        {
            // Each set define bit appends one name after the base names; for example, Defines with
            // the instancing and radius-3 bits give INSTANCING and R3.
            base.Capabilities(capsList);
            if ((Defines & Shader.DefinePremultiplyAlpha) != 0)
                capsList.Add("PREMULTALPHA");
            if ((Defines & Shader.DefineInstancing) != 0)
                capsList.Add("INSTANCING");
            if ((Defines & Shader.DefineRenderTarget) != 0)
                capsList.Add("RENDERTARGET");
            if ((Defines & Shader.DefineRadius1) != 0)
                capsList.Add("R1");
            if ((Defines & Shader.DefineRadius2) != 0)
                capsList.Add("R2");
            if ((Defines & Shader.DefineRadius3) != 0)
                capsList.Add("R3");
            if ((Defines & Shader.DefineRadius4) != 0)
                capsList.Add("R4");
            if ((Defines & Shader.DefineRadius5) != 0)
                capsList.Add("R5");
            if ((Defines & Shader.DefineRadius6) != 0)
                capsList.Add("R6");
            if ((Defines & Shader.DefineRadius7) != 0)
                capsList.Add("R7");
            if ((Defines & DefineBlurReplace) != 0)
                capsList.Add("REPLACE");
        }
    }
}
