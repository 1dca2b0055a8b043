/*
 * Abstract base for 3D shader programs with a plain vertex layout: position, texture coordinate,
 * colour, normal and tangent at fixed indices 0 to 4. It binds only the attributes its Defines
 * bits ask for, points sampler us_0 at unit 0, and adds one capability name per relevant bit.
 */
using System.Collections.Generic;
using OpenTK.Graphics.ES20;

namespace Evtero.Internal.OpenGL
{
    internal abstract class OpenGl3DProgram : OpenGlShaderProgram
    {
        //locations: 0-pos, 1-tex, 2-color, 3-normal, 4-tangent
        private const int VPos = 0;
        private const int VTex = 1;
        private const int VColor = 2;
        private const int VNormal = 3;
        private const int VTangent = 4;


        /// <summary>
        /// Sized by VertexUsage.Count so every usage has a column; only the plain row, row 0, is
        /// filled here.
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
            a[0, (int)Graphics.VertexLayout.VertexUsage.Normal] = VNormal;
            a[0, (int)Graphics.VertexLayout.VertexUsage.Tangent] = VTangent;
            return a;
        }

        public OpenGl3DProgram(OpenGlGraphicsDevice device, ulong defines) : base(device, defines)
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

        public override void Capabilities(List<string> capsList)
        {
            // UV comes from DefineTextureUv, separately from TEXTURING. The attribute bits add
            // NORMALS, TANGENT and COLOR.
            base.Capabilities(capsList);
            if ((Defines & Shader.DefineTexture) != 0)
                capsList.Add("TEXTURING");
            if ((Defines & Shader.DefineAlphaTexture) != 0)
                capsList.Add("ALPHATEXTURE");
            if ((Defines & Shader.DefinePremultiplyAlpha) != 0)
                capsList.Add("PREMULTALPHA");
            if ((Defines & Shader.DefineTextureUv) != 0)
                capsList.Add("UV");
            if ((Defines & Shader.DefineAttributeNormal) != 0)
                capsList.Add("NORMALS");
            if ((Defines & Shader.DefineAttributeTangent) != 0)
                capsList.Add("TANGENT");
            if ((Defines & Shader.DefineAttributeColor) != 0)
                capsList.Add("COLOR");
        }

        protected override void InitializeAttributeLocations()
        {
            GL.BindAttribLocation(Id, VPos, "av_Pos");
            // Texture coordinates bind under DefineTextureUv rather than DefineTexture, matching
            // the UV capability name.
            if ((Defines & Shader.DefineTextureUv) != 0)
                GL.BindAttribLocation(Id, VTex, "av_TexCoord");
            // The colour attribute is bound under DefineAttributeColor, matching COLOR in the
            // capability list, and also under DefineTintColor.
            if ((Defines & (Shader.DefineAttributeColor | Shader.DefineTintColor)) != 0)
                GL.BindAttribLocation(Id, VColor, "av_Color");
            // Normal and tangent are bound only when their attribute bits are set, mirroring
            // NORMALS and TANGENT in Capabilities.
            if ((Defines & Shader.DefineAttributeNormal) != 0)
                GL.BindAttribLocation(Id, VNormal, "av_Normal");
            if ((Defines & Shader.DefineAttributeTangent) != 0)
                GL.BindAttribLocation(Id, VTangent, "av_Tangent");
        }

        protected override void InitializeUniformLocations()
        {
            // Ties sampler us_0 to unit 0; this program must be in use for the write to land on
            // it.
            var loc0 = GL.GetUniformLocation(Id, "us_0");
            GL.Uniform1(loc0, 0);
        }
    }
}
