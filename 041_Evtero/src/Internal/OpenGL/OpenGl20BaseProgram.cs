/*
 * Base 2D program for the shared VertexShader.glsl and PixelShader.glsl pair, used directly and as
 * the parent of the effect and default programs. It fixes attribute indices for a plain layout
 * (position, texture, colour, tint offset) and for an instanced layout. It binds only the
 * attributes the Defines bits call for, points sampler us_0 at unit 0, and maps Defines bits to
 * capability names. SetData uploads nothing here; subclasses override it and
 * InitializeUniformLocations to add their own uniforms.
 */
using System.Collections.Generic;
using OpenTK.Graphics.ES20;

namespace Evtero.Internal.OpenGL
{
    public class OpenGl20BaseProgram : OpenGlShaderProgram
    {
        //locations: 0-pos, 1-tex, 2-color
        private const int VPos = 0;
        private const int VTex = 1;
        private const int VColor = 2;

        /// <summary>
        /// Instance indices 3 to 6 sit above the plain ones, so both sets can be bound together
        /// under instancing. Index 7 carries the plain layout's tint offset.
        /// </summary>
        private const int VPosInstance = 3;
        private const int VTexInstance = 4;
        private const int VOriginInstance = 5;
        private const int VTransformInstance = 6;
        private const int VTintColor = 7;


        /// <summary>
        /// Sized by VertexUsage.Count, so every usage has a column. Row 0 is the plain layout and
        /// row 1 the instanced one.
        /// </summary>
        private static int[,] GetLocations()
        {
            //we keep simple Locations arrays because it's theerotically possible to have program for both
            //vertex styles
            var a = new int[2, (int)Graphics.VertexLayout.VertexUsage.Count];

            //locations for simple vertex buffer
            a[0,(int)Graphics.VertexLayout.VertexUsage.Position] = VPos;
            a[0, (int)Graphics.VertexLayout.VertexUsage.Color] = VColor;
            a[0, (int)Graphics.VertexLayout.VertexUsage.TextureCoordinate] = VTex;
            a[0, (int)Graphics.VertexLayout.VertexUsage.TintOffset] = VTintColor;
            //locations for instanced vertex buffer
            a[1, (int)Graphics.VertexLayout.VertexUsage.Position] = VPosInstance;
            // The instanced row reuses index 2 for colour, so colour comes from the same attribute
            // in both layouts.
            a[1, (int)Graphics.VertexLayout.VertexUsage.Color] = VColor;
            a[1, (int)Graphics.VertexLayout.VertexUsage.TextureCoordinate] = VTexInstance;
            a[1, (int)Graphics.VertexLayout.VertexUsage.BlendIndices] = VOriginInstance;
            a[1, (int)Graphics.VertexLayout.VertexUsage.BlendWeights] = VTransformInstance;
            return a;
        }

        public OpenGl20BaseProgram(OpenGlGraphicsDevice device, ulong defines) : base(device, defines)
        {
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

        public override string VertexProgramName => @"VertexShader.glsl";
        public override string FragmentProgramName => "PixelShader.glsl";

        /// <summary>
        /// The plain program has no per-draw uniforms. The effect and default subclasses read their
        /// data here instead.
        /// </summary>
        public override void SetData(System.IntPtr data, int count)
        {
        }

        public override void Capabilities(List<string> capsList)
        {
            base.Capabilities(capsList);
            // Each set bit appends one name after the base class's names; for example,
            // DefineTexture plus DefineInstancing gives TEXTURING and INSTANCING.
            if ((Defines & Shader.DefineTintColor) != 0)
                capsList.Add("COLORING");
            if ((Defines & Shader.DefineTexture) != 0)
                capsList.Add("TEXTURING");
            if ((Defines & Shader.DefineAlphaTexture) != 0)
                capsList.Add("ALPHATEXTURE");
            if ((Defines & Shader.DefinePremultiplyAlpha) != 0)
                capsList.Add("PREMULTALPHA");
            if ((Defines & Shader.DefineInstancing) != 0)
                capsList.Add("INSTANCING");
            if ((Defines & Shader.DefineRenderTarget) != 0)
                capsList.Add("RENDERTARGET");
            if ((Defines & Shader.DefineGeneratedMipmaps) != 0)
                capsList.Add("MIPS");
            if ((Defines & Shader.DefinePosition3D) != 0)
                capsList.Add("POSITION3D");
        }

        protected override void InitializeAttributeLocations()
        {
            GL.BindAttribLocation(Id, VPos, "av_Pos");
            // Texture coordinates and colour are bound only in variants that use them, mirroring
            // TEXTURING and COLORING in Capabilities.
            if ((Defines & Shader.DefineTexture) != 0)
                GL.BindAttribLocation(Id, VTex, "av_TexCoord");
            if ((Defines & Shader.DefineTintColor) != 0)
                GL.BindAttribLocation(Id, VColor, "av_Color");
            if ((Defines & Shader.DefineInstancing) != 0)
            {
                GL.BindAttribLocation(Id, VPosInstance, "av_PosInstance");
                // The instance texture attribute needs both the instancing bit and the texture
                // bit.
                if ((Defines & Shader.DefineTexture) != 0)
                    GL.BindAttribLocation(Id, VTexInstance, "av_TexInstance");
                GL.BindAttribLocation(Id, VOriginInstance, "av_Origin");
                GL.BindAttribLocation(Id, VTransformInstance, "av_Transform");
            }
        }

        protected override void InitializeUniformLocations()
        {
            // Ties sampler us_0 to unit 0, which requires this program to be in use. The
            // subclasses here call this base, some before and some after caching their own
            // locations.
            var loc0 = GL.GetUniformLocation(Id, "us_0");
            GL.Uniform1(loc0, 0);
        }
    }
}
