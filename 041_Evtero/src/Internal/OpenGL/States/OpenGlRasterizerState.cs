/*
 * Turns a RasterizerDescription into GL values once: the scissor and viewport flags, whether
 * culling is on, and which face to cull.
 */
using Evtero.Graphics;
using Evtero.Graphics.States;
using OpenTK.Graphics.ES20;


namespace Evtero.Internal.OpenGL.States
{

    internal class OpenGlRasterizerState : RasterizerState
    {
        public readonly bool ScissorEnable;
        public readonly bool ViewPortEnable;
        public readonly bool CullEnable;
        public readonly CullFaceMode CullFaceMode;

        public OpenGlRasterizerState(OpenGlGraphicsDevice device, RasterizerDescription description) : base(device, description)
        {
            ScissorEnable = description.ScissorTestEnable;
            ViewPortEnable = description.ViewPortEnable;
            // CullFaceMode is still computed when the mode is None, so only CullEnable records
            // that culling is off.
            CullEnable = description.CullMode != CullMode.None;
            CullFaceMode = OpenGlHelper.CullMode2Gl(description.CullMode);
        }


        protected override void OnContextLost()
        {
        }

        protected override void OnContextReady()
        {
        }
    }
}
