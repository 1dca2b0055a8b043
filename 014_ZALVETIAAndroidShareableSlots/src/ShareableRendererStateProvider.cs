/*
 * Builds a RenderState snapshot of the current GPU state. Blend, rasterizer, viewport and scissor
 * settings come from the engine's device context. When that context is OpenGL-backed, the bound
 * program, framebuffer, buffers, enabled vertex attributes and per-unit textures are also read
 * from the engine's own tracked state. GL itself is queried only for the active texture unit,
 * which is restored after the texture loop. PostRender does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Graphics;
using Evtero.Internal.OpenGL;
using Slots.Common;
using OpenGlTarget = OpenTK.Graphics.ES20.BufferTarget;

namespace ZALVETIA.Android.ShareableSlots
{
    public class ShareableRendererStateProvider : IShareableRendererStateProvider
    {
        public RenderState GetRendererState(RenderContext renderContext)
        {
            var rs = new RenderState();

            var deviceContext = renderContext.GraphicsDevice.ImmediateContext;
            // OpenGLES 3.2 API - https://www.khronos.org/files/opengles_shading_language.pdf
            var blendState = deviceContext.BlendState.Description;
            var rState = deviceContext.RasterizerContext.State.Description;
            var viewport = deviceContext.RasterizerContext.ViewPort;
            var curRenderTarget = renderContext.DeviceContext.CurrentTargetView as RenderTarget2DView;
            var scissorRect = deviceContext.RasterizerContext.Scissor;

            if (deviceContext is OpenGlDeviceContext ctx)
            {
                // Records the locations of only those vertex attributes the engine marks as
                // enabled.
                rs.enabledVertexAttribArrays = ctx.VertexAttributeArray.VertexAttributes
                    .Where(attr => attr.IsEnabled).Select(attr => attr.Location).ToArray();
                rs.program = (ctx.Program as OpenGlShaderProgram).Id;
                rs.framebufferBinding = (ctx.CurrentTargetView as OpenGlRenderTargetView).FrameBufferId;
                rs.renderbufferBinding = 0 /* during Draw calls is always NONE registered*/;
                // Takes the first tracked buffer bound to the element-array target, or to the
                // array target in the next statement, and uses 0 when none is found, which is GL's
                // unbound value.
                rs.elementArrayBinding = ((ctx.CurDataBuffers.FirstOrDefault(bd =>
                    (bd != null) && (bd.BufferTarget == OpenGlTarget.ElementArrayBuffer))))?.BufferId ?? 0;
                rs.arrayBufferBinding = ((ctx.CurDataBuffers.FirstOrDefault(bd =>
                    (bd != null) && (bd.BufferTarget == OpenGlTarget.ArrayBuffer))))?.BufferId ?? 0;
                // Read before the loop, which switches the active unit, so the original unit can
                // be restored afterwards.
                var actTexUnit = GetGlInt(OpenTK.Graphics.ES20.GetPName.ActiveTexture);
                var texUnits = new List<TextureModel>();
                // Adds one TextureModel per engine texture slot. target holds the slot index, and
                // texture holds the GL texture id, or 0 when the slot holds no 2D texture.
                for (int i = 0; i < ctx.Textures.Length; i++)
                {
                    var tex2D = ctx.Textures[i] as OpenGlTexture2D;
                    int id = 0;
                    if (tex2D != null)
                    {

                        id = tex2D.Context.TextureId;
                    }

                    OpenTK.Graphics.ES20.GL.ActiveTexture((OpenTK.Graphics.ES20.TextureUnit)(Evtero.Internal.OpenGL.GL.GL_TEXTURE0 + i));
                    texUnits.Add(new TextureModel
                    {
                        target = i,
                        texture = id
                    });
                }

                // Restores the unit that was active before the loop made each unit active in turn.
                OpenTK.Graphics.ES20.GL.ActiveTexture((OpenTK.Graphics.ES20.TextureUnit)actTexUnit);
                // GL reports the active unit as an enum value, so subtracting GL_TEXTURE0 stores
                // an index. For example, GL_TEXTURE0 + 2 becomes 2.
                rs.activeTexture = actTexUnit - Evtero.Internal.OpenGL.GL.GL_TEXTURE0;
                rs.textureUnits = texUnits.ToArray();
            }

            rs.blend = blendState.Enable;
            rs.scissorTest = rState.ScissorTestEnable;
            // Order is source RGB, destination RGB, source alpha, destination alpha, the parameter
            // order of glBlendFuncSeparate.
            rs.blendFuncSeparate = new int[]
            {
                (int)blendState.SourceBlendFactor, 
                (int)blendState.DestinationBlendFactor,
                (int)blendState.SourceAlphaBlendFactor,
                (int)blendState.DestinationAlphaBlendFactor
            };
            // Keeps the engine viewport's origin but takes width and height from the current
            // render target rather than from the viewport.
            rs.viewport = new int[] {viewport.Left, viewport.Top, curRenderTarget.Width, curRenderTarget.Height};
            rs.scissorBox = new int[]{scissorRect.X, scissorRect.Y, scissorRect.Width, scissorRect.Height};

            return rs;
        }

        public void PostRender(RenderContext renderContext, RenderState renderState)
        {  
        }

        /// <summary>
        /// Reads a single integer GL state value for the given parameter name.
        /// </summary>
        private int GetGlInt(OpenTK.Graphics.ES20.GetPName pName)
        {
            int value;
            OpenTK.Graphics.ES20.GL.GetInteger(pName, out value);
            return value;
        }
    }
}
