/*
 * Feeds the signed distance field shader, which has face, outline and underlayer layers. Each
 * layer has a contrast, dilate, dissolve and colour, and the underlayer also has an offset. Define
 * bits 13 to 15 turn each layer on, and bits 34 to 36 add up to three more textures.
 * InitializeUniformLocations looks up every layer uniform but binds samplers only for the textures
 * that are enabled; SetData writes all of them from one SdfParameters block.
 */
using System.Collections.Generic;


namespace Evtero.Internal.OpenGL
{
    internal class SignedDistanceFieldProgram : OpenGl20BaseProgram
    {
        /// <summary>
        /// These are filled once in InitializeUniformLocations and read by SetData on each call.
        /// </summary>
        private int _faceContrastLocation;
        private int _faceDilateLocation;
        private int _outlineContrastLocation;
        private int _outlineDilateLocation;
        private int _underLayerContrastLocation;
        private int _underLayerDilateLocation;
        private int _underLayerOffsetLocation;
        private int _faceDissolveLocation;
        private int _outlineDissolveLocation;
        private int _underLayerDissolveLocation;
        private int _faceColorLocation;
        private int _outlineColorLocation;
        private int _underLayerColorLocation;

        public SignedDistanceFieldProgram(OpenGlGraphicsDevice device, ulong defines) : base(device, defines)
        {
        }

        protected override void InitializeUniformLocations()
        {
            _faceContrastLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "faceContrast");
            _faceDilateLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "faceDilate");
            _outlineContrastLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "outlineContrast");
            _outlineDilateLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "outlineDilate");
            _underLayerContrastLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "underLayerContrast");
            _underLayerDilateLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "underLayerDilate");
            _underLayerOffsetLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "underLayerOffset");
            _faceDissolveLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "faceDissolve");
            _outlineDissolveLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "outlineDissolve");
            _underLayerDissolveLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "underLayerDissolve");
            _faceColorLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "faceColor");
            _outlineColorLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "outlineColor");
            _underLayerColorLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "underLayerColor");


            // Bit 34 puts us_1 on texture unit 5, bit 35 puts us_2 on unit 6 and bit 36 puts us_3
            // on unit 7; the texture for each must be bound to that unit.
            if ((Defines & (1ul << 34)) != 0)
            {
                var envMapLocation = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "us_1");
                // Uniform1 acts on the program in use, so Id must be bound while this method runs.
                OpenTK.Graphics.ES20.GL.Uniform1(envMapLocation, 5);
            }

            if ((Defines & (1ul << 35)) != 0)
            {
                var reflMapLocation1 = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "us_2");
                OpenTK.Graphics.ES20.GL.Uniform1(reflMapLocation1, 6);
            }

            // 1ul keeps the shift in 64 bits, because on an int the shift count is masked to 5
            // bits and 1 << 36 would give 1 << 4.
            if ((Defines & (1ul << 36)) != 0)
            {
                var reflMapLocation1 = OpenTK.Graphics.ES20.GL.GetUniformLocation(Id, "us_3");
                OpenTK.Graphics.ES20.GL.Uniform1(reflMapLocation1, 7);
            }

            base.InitializeUniformLocations();
        }

        public override void Capabilities(List<string> capsList)
        {
            base.Capabilities(capsList);

            // Here bits 13 to 15 mean FACE, OUTLINE and UNDERLAYER, while the multi-light program
            // reads the same bits as colours, so a define mask is only meaningful for its own
            // program.
            if ((Defines & (1ul << 13)) != 0)
                capsList.Add("FACE");
            if ((Defines & (1ul << 14)) != 0)
                capsList.Add("OUTLINE");
            if ((Defines & (1ul << 15)) != 0)
                capsList.Add("UNDERLAYER");
            // These TEXTURING bits are the same three that choose the samplers above, so the
            // macros and the sampler units stay paired.
            if ((Defines & (1ul << 34)) != 0)
                capsList.Add("TEXTURING2");
            if ((Defines & (1ul << 35)) != 0)
                capsList.Add("TEXTURING3");
            if ((Defines & (1ul << 36)) != 0)
                capsList.Add("TEXTURING4");
        }
        /// <summary>
        /// data is an SdfParameters; each layer's uniforms are left out of the variants without
        /// that layer and come back as -1, which GL ignores.
        /// </summary>
        public override unsafe void SetData(System.IntPtr data, int count)
        {
            // count is not checked, so data must point to a whole SdfParameters.
            var p = (Graphics.SdfParameters*)data;
            // Every uniform is sent on each call, whichever layers the define bits include.
            OpenTK.Graphics.ES20.GL.Uniform1(_faceContrastLocation, p->FaceContrast);
            OpenTK.Graphics.ES20.GL.Uniform1(_faceDilateLocation, p->FaceDilate);
            OpenTK.Graphics.ES20.GL.Uniform1(_faceDissolveLocation, p->FaceDissolve);
            OpenTK.Graphics.ES20.GL.Uniform4(_faceColorLocation, p->FaceColor.R, p->FaceColor.G, p->FaceColor.B, p->FaceColor.A);
            OpenTK.Graphics.ES20.GL.Uniform1(_outlineContrastLocation, p->OutlineContrast);
            OpenTK.Graphics.ES20.GL.Uniform1(_outlineDilateLocation, p->OutlineDilate);
            OpenTK.Graphics.ES20.GL.Uniform1(_outlineDissolveLocation, p->OutlineDissolve);
            OpenTK.Graphics.ES20.GL.Uniform4(_outlineColorLocation, p->OutlineColor.R, p->OutlineColor.G, p->OutlineColor.B, p->OutlineColor.A);
            OpenTK.Graphics.ES20.GL.Uniform1(_underLayerContrastLocation, p->UnderLayerContrast);
            OpenTK.Graphics.ES20.GL.Uniform1(_underLayerDilateLocation, p->UnderLayerDilate);
            OpenTK.Graphics.ES20.GL.Uniform1(_underLayerDissolveLocation, p->UnderLayerDissolve);
            // The offset goes as a vec2 and each colour as four floats in R, G, B, A order.
            OpenTK.Graphics.ES20.GL.Uniform2(_underLayerOffsetLocation, p->UnderLayerOffset.X, p->UnderLayerOffset.Y);
            OpenTK.Graphics.ES20.GL.Uniform4(_underLayerColorLocation, p->UnderLayerColor.R, p->UnderLayerColor.G, p->UnderLayerColor.B, p->UnderLayerColor.A);
        }

        public override string VertexProgramName => "SdfVertexShader.glsl";
        public override string FragmentProgramName => "SdfPixelShader.glsl";
    }
}
