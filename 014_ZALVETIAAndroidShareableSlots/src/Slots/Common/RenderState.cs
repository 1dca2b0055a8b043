namespace Slots.Common
{
    /// <summary>
    /// The renderer's GL state that a shared slot's own drawing starts from (and is handed as JSON):
    /// the bound program, buffers and textures, blending, scissor and viewport.
    /// </summary>
    public class RenderState
    {
        public int[] enabledVertexAttribArrays;
        public int program;
        public int framebufferBinding;
        public int renderbufferBinding;
        public int elementArrayBinding;
        public int arrayBufferBinding;
        public int activeTexture;
        public TextureModel[] textureUnits;
        public bool blend;
        public bool scissorTest;
        public int[] blendFuncSeparate;
        public int[] viewport;
        public int[] scissorBox;
    }

    /// <summary>
    /// The texture bound to a texture unit.
    /// </summary>
    public class TextureModel
    {
        public int target;
        public int texture;
    }

    /// <summary>
    /// Reads the renderer's state for a shared slot's drawing, and restores what it needs after it.
    /// </summary>
    public interface IShareableRendererStateProvider
    {
        RenderState GetRendererState(Evtero.Graphics.RenderContext renderContext);

        void PostRender(Evtero.Graphics.RenderContext renderContext, RenderState renderState);
    }
}
