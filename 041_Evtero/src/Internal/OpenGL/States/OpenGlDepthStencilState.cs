/*
 * Turns a DepthStencilDescription into GL values once, at construction: the depth test, write flag
 * and function, the stencil function, the reference value and masks, and the fail, depth-fail and
 * pass operations. There is a single set of stencil fields, with none kept per face. Everything is
 * read-only, so the context handlers have nothing to rebuild.
 */
using Evtero.Graphics;
using Evtero.Graphics.States;
using OpenTK.Graphics.ES20;


namespace Evtero.Internal.OpenGL.States
{
    internal class OpenGlDepthStencilState : DepthStencilState
    {
        public readonly bool DepthEnable;
        public readonly bool DepthWriteEnable;
        public readonly DepthFunction DepthFunction;

        public readonly bool StencilEnable;
        public readonly StencilFunction StencilFunction;
        
        public readonly StencilOp FailStencilOperation;
        public readonly StencilOp ZFailStencilOperation;
        public readonly StencilOp ZPassStencilOperation;

        public readonly int ReferenceValue;
        public readonly int StencilMask;
        public readonly int StencilWriteMask;


        public OpenGlDepthStencilState(IGraphicsDevice device, DepthStencilDescription description) : base(device, description)
        {
            DepthEnable = description.DepthEnable;
            DepthWriteEnable = description.DepthWriteEnable;
            // The comparison is mapped twice, once to the depth enum and once to the stencil enum,
            // because the bindings keep them as separate types.
            DepthFunction = OpenGlHelper.CompareFunc2DepthGl(description.DepthFunction);

            StencilEnable = description.StencilEnable;
            StencilFunction = OpenGlHelper.CompareFunc2StencilGl(description.StencilFunction);
            ReferenceValue = description.ReferenceValue;
            StencilMask = (int)description.StencilMask;
            StencilWriteMask = (int)description.StencilWriteMask;

            FailStencilOperation = OpenGlHelper.StencilOperation2Gl(description.Fail);
            ZFailStencilOperation = OpenGlHelper.StencilOperation2Gl(description.ZFail);
            ZPassStencilOperation = OpenGlHelper.StencilOperation2Gl(description.ZPass);

        }


        protected override void OnContextLost()
        {
        }

        protected override void OnContextReady()
        {
        }
    }
}
