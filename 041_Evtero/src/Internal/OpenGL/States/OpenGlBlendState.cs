/*
 * Turns a BlendDescription into GL values once, at construction: the equations and the source and
 * destination factors for colour and alpha, plus one write flag per channel. The fields are
 * read-only plain values, so the context lost and ready handlers have nothing to do.
 */
using Evtero.Graphics;
using Evtero.Graphics.States;
using OpenTK.Graphics.ES20;


namespace Evtero.Internal.OpenGL.States
{
    internal class OpenGlBlendState : BlendState
    {
        public readonly bool Enable;
        /// <summary>
        /// The two equations use the ES 3.0 enum and the four factors use the ES 2.0 enums,
        /// matching what the helper returns for each.
        /// </summary>
        public readonly OpenTK.Graphics.ES30.BlendEquationMode EquationMode;
        public readonly OpenTK.Graphics.ES30.BlendEquationMode EquationAlphaMode;
        public readonly BlendingFactorSrc BlendFactorSrc;
        public readonly BlendingFactorSrc BlendAlphaFactorSrc;
        public readonly BlendingFactorDest BlendFactorDest;
        public readonly BlendingFactorDest BlendAlphaFactorDest;
        public readonly bool WriteMaskR;
        public readonly bool WriteMaskG;
        public readonly bool WriteMaskB;
        public readonly bool WriteMaskA;

        public OpenGlBlendState(IGraphicsDevice device, BlendDescription description) : base(device, description)
        {
            Enable = description.Enable;
            EquationMode = OpenGlHelper.BlendFunction2Gl(description.BlendFunction);
            EquationAlphaMode = OpenGlHelper.BlendFunction2Gl(description.BlendAlphaFunction);
            BlendFactorSrc = OpenGlHelper.BlendFactorSrc2Gl(description.SourceBlendFactor);
            BlendAlphaFactorSrc = OpenGlHelper.BlendFactorSrc2Gl(description.SourceAlphaBlendFactor);
            BlendFactorDest = OpenGlHelper.BlendFactorDst2Gl(description.DestinationBlendFactor);
            BlendAlphaFactorDest = OpenGlHelper.BlendFactorDst2Gl(description.DestinationAlphaBlendFactor);
            // Each flag tests one bit of the mask: a mask of Red and Alpha leaves WriteMaskR and
            // WriteMaskA true and WriteMaskG and WriteMaskB false.
            WriteMaskR = (description.ColorWriteMask & Graphics.ColorWriteMaskFlags.Red) != 0;
            WriteMaskG = (description.ColorWriteMask & Graphics.ColorWriteMaskFlags.Green) != 0;
            WriteMaskB = (description.ColorWriteMask & Graphics.ColorWriteMaskFlags.Blue) != 0;
            WriteMaskA = (description.ColorWriteMask & Graphics.ColorWriteMaskFlags.Alpha) != 0;
        }

        protected override void OnContextLost()
        {
        }

        protected override void OnContextReady()
        {
        }
    }
}
