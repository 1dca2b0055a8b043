/*
 * Main 2D program. It handles extra texturing on up to three more units, modulate and add modes,
 * colour offset, colour adjust, a single mask, up to four multimask units, displacement, outline
 * and YUV sources. InitializeUniformLocations, with the program in use, looks up only the uniforms
 * a variant's Defines bits enable and fixes each sampler to a texture unit. SetData then reads a
 * DefaultProgramParams block and writes only the groups gated by the same bits. Both methods must
 * test identical conditions, because a location field that was never looked up keeps its default
 * of 0.
 */
using System.Collections.Generic;
using Evtero.Graphics;
using OpenTK.Graphics.ES20;

namespace Evtero.Internal.OpenGL
{
    public class OpenGl20DefaultProgram : OpenGl20BaseProgram
    {
        public OpenGl20DefaultProgram(OpenGlGraphicsDevice device, ulong defines)
            : base(device, defines)
        {
        }

        public override void Capabilities(List<string> capsList)
        {
            // Each extra bit adds one name after the base list. FlagTexturingSecond to
            // FlagTexturingFourth give TEXTURING2 to TEXTURING4, and DefineOutline gives EDGEMASK.
            base.Capabilities(capsList);
            if ((Defines & Shader.FlagTexturingSecond) != 0)
                capsList.Add("TEXTURING2");
            if ((Defines & Shader.FlagTexturingThird) != 0)
                capsList.Add("TEXTURING3");
            if ((Defines & Shader.FlagTexturingFourth) != 0)
                capsList.Add("TEXTURING4");
            if ((Defines & Shader.DefineModulate) != 0)
                capsList.Add("MODULATE");
            if ((Defines & Shader.DefineAdd) != 0)
                capsList.Add("ADD");
            if ((Defines & Shader.FlagModulate1) != 0)
                capsList.Add("MODULATE1");
            if ((Defines & Shader.FlagAdd1) != 0)
                capsList.Add("ADD1");
            if ((Defines & Shader.FlagModulate2) != 0)
                capsList.Add("MODULATE2");
            if ((Defines & Shader.FlagAdd2) != 0)
                capsList.Add("ADD2");
            if ((Defines & Shader.FlagModulate3) != 0)
                capsList.Add("MODULATE3");
            if ((Defines & Shader.FlagAdd3) != 0)
                capsList.Add("ADD3");
            if ((Defines & Shader.DefineReplace) != 0)
                capsList.Add("REPLACE");
            if ((Defines & Shader.DefineColorAdjust) != 0)
                capsList.Add("COLOR_ADJUST");
            if ((Defines & Shader.DefineMask) != 0)
                capsList.Add("MASK");
            if ((Defines & Shader.DefineYuvTexturing) != 0)
                capsList.Add("YUVTEXTURING");
            if ((Defines & Shader.DefineYuvAlphaMapping) != 0)
                capsList.Add("YUVALPHA");
            if ((Defines & Shader.DefineColoringOffset) != 0)
                capsList.Add("COLOROFFSET");
            if ((Defines & Shader.DefineMask1) != 0)
                capsList.Add("MULTIMASK1");
            if ((Defines & Shader.DefineMask2) != 0)
                capsList.Add("MULTIMASK2");
            if ((Defines & Shader.DefineMask3) != 0)
                capsList.Add("MULTIMASK3");
            if ((Defines & Shader.DefineMask4) != 0)
                capsList.Add("MULTIMASK4");
            if ((Defines & Shader.DefineMultimaskAdd) != 0)
                capsList.Add("MULTIMASKADD");
            if ((Defines & Shader.DefineMultimaskMul) != 0)
                capsList.Add("MULTIMASKMULT");
            if ((Defines & Shader.DefineMultimaskXor) != 0)
                capsList.Add("MULTIMASKXOR");
            if ((Defines & Shader.DefineDisplacement) != 0)
                capsList.Add("DISPLACEMENT");
            if ((Defines & Shader.DefineExternalTexturing) != 0)
                capsList.Add("EXTERNALTEXTURING");
            if ((Defines & Shader.DefineYuvBiplanarTexturing) != 0)
                capsList.Add("YUVBIPLANARTEXTURING");
            if ((Defines & Shader.DefineOutline) != 0)
                capsList.Add("EDGEMASK");
            if ((Defines & Shader.DefineRenderTarget4) != 0)
                capsList.Add("RENDERTARGET4");
        }

        /// <summary>
        /// Uniform locations cached by InitializeUniformLocations; each group is looked up, and
        /// later written in SetData, only under its own define condition.
        /// </summary>
        int _clrOffLocation;

        int _brLocation, _mtxLocation;

        /// <summary>
        /// These hold the single mask's position, origin, 2x2 matrix, texture coordinate and
        /// texture coordinate scale.
        /// </summary>
        int _mp, _mo, _mm, _mtexc, _mtexcs;

        /// <summary>
        /// One group per multimask unit, holding position, origin, inverse texture size and 2x2
        /// transform. Group 4 also serves displacement and outline.
        /// </summary>
        int _mm1Pos, _mm1Orig, _mm1InvTex, _mm1Transform;

        int _mm2Pos, _mm2Orig, _mm2InvTex, _mm2Transform;

        int _mm3Pos, _mm3Orig, _mm3InvTex, _mm3Transform;

        int _mm4Pos, _mm4Orig, _mm4InvTex, _mm4Transform;

        /// <summary>
        /// These two locations are shared by displacement and outline, and are looked up when
        /// either bit is set.
        /// </summary>
        int _factor, _smoothStep;

        /// <summary>
        /// Location of uf_texFix, written from YuvUvScale in YUV variants.
        /// </summary>
        int _tf;

        /// <summary>
        /// data is a DefaultProgramParams; only the blocks this variant's defines compiled in are
        /// uploaded. ColorAdjust holds brightness, saturation, contrast and hue angle, as the
        /// joint effects fill it.
        /// </summary>
        public override unsafe void SetData(System.IntPtr data, int count)
        {
            var p = (DefaultProgramParams*)data;
            // The colour offset is a vec4 taken directly from Color.
            if ((Defines & Shader.DefineColoringOffset) != 0)
                GL.Uniform4(_clrOffLocation, p->Color.R, p->Color.G, p->Color.B, p->Color.A);
            if ((Defines & Shader.DefineColorAdjust) != 0)
            {
                // Brightness X goes to all three channels of br, so X = 0.1 gives (0.1, 0.1, 0.1).
                // The hue matrix is built from W, Y and Z and uploaded as one untransposed mat3.
                GL.Uniform3(_brLocation, p->ColorAdjust.X, p->ColorAdjust.X, p->ColorAdjust.X);
                Graphics.Effects.Hue.CreateHueTransformFlashColorSpace(p->ColorAdjust.W, p->ColorAdjust.Y, p->ColorAdjust.Z, out var mtx);
                GL.UniformMatrix3(_mtxLocation, 1, false, (float*)&mtx);
            }
            if ((Defines & Shader.DefineMask) != 0)
            {
                GL.Uniform2(_mp, p->Mask.MaskPosition.X, p->Mask.MaskPosition.Y);
                GL.Uniform2(_mo, p->Mask.MaskOrigin.X, p->Mask.MaskOrigin.Y);
                // The mask matrix is read from its address in the struct and, with transpose
                // false, its four floats are taken in GL's column order.
                GL.UniformMatrix2(_mm, 1, false, (float*)&p->Mask.MaskMatrix);
                GL.Uniform2(_mtexc, p->Mask.MaskTexCoord.X, p->Mask.MaskTexCoord.Y);
                GL.Uniform2(_mtexcs, p->Mask.MaskTexCoordScale.X, p->Mask.MaskTexCoordScale.Y);
            }
            // Two floats scale the texture coordinates passed to uf_texFix.
            if ((Defines & Shader.DefineYuvTexturing) != 0)
                GL.Uniform2(_tf, p->YuvUvScale.X, p->YuvUvScale.Y);
            if ((Defines & Shader.DefineMask1) != 0)
                SetMaskUnit(_mm1Pos, _mm1Orig, _mm1InvTex, _mm1Transform, &p->MaskUnit1);
            if ((Defines & Shader.DefineMask2) != 0)
                SetMaskUnit(_mm2Pos, _mm2Orig, _mm2InvTex, _mm2Transform, &p->MaskUnit2);
            if ((Defines & Shader.DefineMask3) != 0)
                SetMaskUnit(_mm3Pos, _mm3Orig, _mm3InvTex, _mm3Transform, &p->MaskUnit3);
            // Unit 4's data is written for Mask4 and also for displacement and outline, matching
            // the lookup condition in InitializeUniformLocations.
            if ((Defines & Shader.DefineMask4) != 0 || (Defines & Shader.DefineDisplacement) != 0 || (Defines & Shader.DefineOutline) != 0)
                SetMaskUnit(_mm4Pos, _mm4Orig, _mm4InvTex, _mm4Transform, &p->MaskUnit4);
            // Both values are uploaded under either displacement or outline.
            if ((Defines & Shader.DefineDisplacement) != 0 || (Defines & Shader.DefineOutline) != 0)
            {
                GL.Uniform1(_factor, p->Factor);
                GL.Uniform1(_smoothStep, p->SmoothStep);
            }
        }

        /// <summary>
        /// Writes one multimask unit's four uniforms from a MaskUnitParameters read in place.
        /// Callers must pass the locations in the order position, origin, inverse texture size,
        /// transform, to match the fields written.
        /// </summary>
        private static unsafe void SetMaskUnit(int position, int origin, int inverseTexture, int transform, MaskUnitParameters* unit)
        {
            GL.Uniform2(position, unit->Position.X, unit->Position.Y);
            GL.Uniform2(origin, unit->Origin.X, unit->Origin.Y);
            GL.Uniform2(inverseTexture, unit->TextureInverseDimension.X, unit->TextureInverseDimension.Y);
            GL.UniformMatrix2(transform, 1, false, (float*)&unit->Transform);
        }

        protected override void InitializeUniformLocations()
        {
            // The base call sets us_0 to unit 0. The blocks below fix the other samplers: us_U to
            // 1, us_V to 2, us_A to 3, us_M to 4, us_1 to 5, us_2 to 6 and us_3 to 7.
            base.InitializeUniformLocations();

            if ((Defines & Shader.DefineColoringOffset) != 0)
            {
                _clrOffLocation = GL.GetUniformLocation(Id, "clrOffset");
            }

            if ((Defines & Shader.DefineColorAdjust) != 0)
            {
                _brLocation = GL.GetUniformLocation(Id, "br");
                _mtxLocation = GL.GetUniformLocation(Id, "hue");
            }

            if ((Defines & Shader.DefineMask) != 0)
            {
                _mp = GL.GetUniformLocation(Id, "maskPosition");
                _mo = GL.GetUniformLocation(Id, "maskOrigin");
                _mm = GL.GetUniformLocation(Id, "maskMatrix");
                _mtexc = GL.GetUniformLocation(Id, "maskTexCoord");
                _mtexcs = GL.GetUniformLocation(Id, "maskTexCoordScale");
                // us_M is set to unit 4 both here and for Mask1, so the single mask and the first
                // multimask unit read the same unit.
                var us_M = GL.GetUniformLocation(Id, "us_M");
                GL.Uniform1(us_M, 4);
            }

            if ((Defines & Shader.DefineYuvTexturing) != 0)
            {
                _tf = GL.GetUniformLocation(Id, "uf_texFix");

                var us_U = GL.GetUniformLocation(Id, "us_U");
                var us_V = GL.GetUniformLocation(Id, "us_V");
                var us_A = GL.GetUniformLocation(Id, "us_A");

                // Planar YUV assigns its U, V and alpha samplers to units 1, 2 and 3.
                GL.Uniform1(us_U, 1);
                GL.Uniform1(us_V, 2);
                GL.Uniform1(us_A, 3);
            }

            // The second, third and fourth texture samplers go to units 5, 6 and 7.
            if ((Defines & Shader.FlagTexturingSecond) != 0)
            {
                var us_1 = GL.GetUniformLocation(Id, "us_1");
                GL.Uniform1(us_1, 5);
            }

            if ((Defines & Shader.FlagTexturingThird) != 0)
            {
                var us_2 = GL.GetUniformLocation(Id, "us_2");
                GL.Uniform1(us_2, 6);
            }

            if ((Defines & Shader.FlagTexturingFourth) != 0)
            {
                var us_3 = GL.GetUniformLocation(Id, "us_3");
                GL.Uniform1(us_3, 7);
            }

            if ((Defines & Shader.DefineMask1) != 0)
            {
                _mm1Pos = GL.GetUniformLocation(Id, "mMask1Position");
                _mm1Orig = GL.GetUniformLocation(Id, "mMask1Origin");
                _mm1Transform = GL.GetUniformLocation(Id, "mMask1Transform");
                _mm1InvTex = GL.GetUniformLocation(Id, "mMask1InvTex");
                var us_M = GL.GetUniformLocation(Id, "us_M");
                GL.Uniform1(us_M, 4);
            }

            // Mask2 to Mask4 use the us_1, us_2 and us_3 samplers on units 5 to 7, the same
            // samplers and units the extra texturing flags assign.
            if ((Defines & Shader.DefineMask2) != 0)
            {
                _mm2Pos = GL.GetUniformLocation(Id, "mMask2Position");
                _mm2Orig = GL.GetUniformLocation(Id, "mMask2Origin");
                _mm2Transform = GL.GetUniformLocation(Id, "mMask2Transform");
                _mm2InvTex = GL.GetUniformLocation(Id, "mMask2InvTex");
                var us_1 = GL.GetUniformLocation(Id, "us_1");
                GL.Uniform1(us_1, 5);
            }

            if ((Defines & Shader.DefineMask3) != 0)
            {
                _mm3Pos = GL.GetUniformLocation(Id, "mMask3Position");
                _mm3Orig = GL.GetUniformLocation(Id, "mMask3Origin");
                _mm3Transform = GL.GetUniformLocation(Id, "mMask3Transform");
                _mm3InvTex = GL.GetUniformLocation(Id, "mMask3InvTex");
                var us_2 = GL.GetUniformLocation(Id, "us_2");
                GL.Uniform1(us_2, 6);
            }

            // Displacement and outline also look up the mask-4 group and unit 7, because SetData
            // writes their data through MaskUnit4.
            if ((Defines & Shader.DefineMask4) != 0 || (Defines & Shader.DefineDisplacement) != 0 || (Defines & Shader.DefineOutline) != 0)
            {
                _mm4Pos = GL.GetUniformLocation(Id, "mMask4Position");
                _mm4Orig = GL.GetUniformLocation(Id, "mMask4Origin");
                _mm4Transform = GL.GetUniformLocation(Id, "mMask4Transform");
                _mm4InvTex = GL.GetUniformLocation(Id, "mMask4InvTex");
                var us_3 = GL.GetUniformLocation(Id, "us_3");
                GL.Uniform1(us_3, 7);
            }

            if ((Defines & Shader.DefineDisplacement) != 0 || (Defines & Shader.DefineOutline) != 0)
            {
                _factor = GL.GetUniformLocation(Id, "factor");
                _smoothStep = GL.GetUniformLocation(Id, "smoothStep");
            }

            // Biplanar YUV sets only us_U, on unit 1.
            if ((Defines & Shader.DefineYuvBiplanarTexturing) != 0)
            {
                var us_U = GL.GetUniformLocation(Id, "us_U");
                GL.Uniform1(us_U, 1);
            }
        }
    }
}
