/*
 * Stateless GL helpers shared by the texture and render target wrappers. They create textures with
 * all levels and faces, and framebuffers with a color attachment and an optional depth attachment.
 * They also unbind and delete textures, apply sampler parameters, and read or write debug labels.
 * Texture creation binds the new texture, fills it and then unbinds it, whereas parameter setting
 * acts on whatever texture is currently bound. Deletion first clears the texture from its last
 * unit, so a deleted id is not left bound there.
 */
using Evtero.Graphics;
using Evtero.Internal.OpenGL.Extensions;
using OpenTK.Graphics.ES20;
using System;
using PixelFormat = OpenTK.Graphics.ES20.PixelFormat;

namespace Evtero.Internal.OpenGL
{
    internal static class OpenGlTextureHelper
    {
        /// <summary>
        /// Returns the generated id as is. When it is not positive, nothing is bound or allocated.
        /// </summary>
        public static int CreateTexture(
            TextureTarget binding,
            TextureTarget target,
            PixelFormat pixelFormat,
            PixelType pixelType,
            LevelDescription[] levelDescriptions,
            int facesCount,
            IntPtr[,] data,
            GraphicsDeviceSpecific specific)
        {
            GL.GenTextures(1, out int id);
            if (id > 0)
            {
                GL.BindTexture(binding, id);
                // The internal format starts out equal to the pixel format. When the device has
                // the BGRA extension, it may replace that value through the ref argument.
                int level = (int)pixelFormat;
                specific.BgraInternalFormat?.GetInternalPixelFormat((int)pixelFormat, ref level);
                for (int levelIndex = 0; levelIndex < levelDescriptions.Length; ++levelIndex)
                {
                    ref var descr = ref levelDescriptions[levelIndex];
                    for (int i = 0; i < facesCount; ++i)
                    {
                        var buffer = IntPtr.Zero;
                        // The data array is indexed by level and then face. A null array, or any
                        // level beyond its first dimension, uploads IntPtr.Zero, which allocates
                        // storage without contents. Example: with 3 levels and a data array of one
                        // row, level 0 is uploaded and levels 1 and 2 stay empty. The second
                        // dimension must cover facesCount, or the index throws.
                        if (data != null && levelIndex < data.GetLength(0))
                            buffer = data[levelIndex, i];
                        // target + i steps through consecutive face targets. For 2D textures
                        // facesCount is 1, so only the target itself is used.
                        GL.TexImage2D(
                            target + i,
                            levelIndex,
                            (PixelInternalFormat)level,
                            descr.Width,
                            descr.Height,
                            0,
                            pixelFormat,
                            pixelType,
                            buffer);
                    }
                }
                GL.BindTexture(binding, 0);
                // Flush submits the upload commands without waiting for them to finish.
                GL.Flush();
            }

            return id;
        }

        /// <summary>
        /// Single-level variant with no pixel data, whose internal format is the pixel format cast
        /// directly. The render target uses it for its depth texture.
        /// </summary>
        public static int CreateTexture(
            TextureTarget binding,
            TextureTarget target,
            PixelFormat pixelFormat,
            PixelType pixelType,
            int width,
            int height)
        {
            GL.GenTextures(1, out int id);
            if (id > 0)
            {
                PixelInternalFormat internalFormat = (PixelInternalFormat)pixelFormat;
                GL.BindTexture(binding, id);
                GL.TexImage2D(
                    target,
                    0,
                    internalFormat,
                    width,
                    height,
                    0,
                    pixelFormat,
                    pixelType,
                    IntPtr.Zero);
                GL.BindTexture(binding, 0);
                GL.Flush();
            }

            return id;
        }

        public static int CreateRenderTarget(int textureId, int depthTextureId, SurfaceFormat depthStencilFormat)
        {
            // The new framebuffer stays bound to the Framebuffer target after this method returns.
            GL.GenFramebuffers(1, out int id);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, id);
            GL.FramebufferTexture2D(
                FramebufferTarget.Framebuffer,
                FramebufferSlot.ColorAttachment0,
                TextureTarget.Texture2D,
                textureId,
                0);
            // DepthStencil attaches the same texture to both the depth and stencil slots, and
            // Depth attaches it to the depth slot only. Any other format adds no depth attachment.
            switch (depthStencilFormat)
            {
                case SurfaceFormat.DepthStencil:
                    GL.FramebufferTexture2D(
                        FramebufferTarget.Framebuffer,
                        FramebufferSlot.DepthAttachment,
                        TextureTarget.Texture2D,
                        depthTextureId,
                        0);
                    GL.FramebufferTexture2D(
                        FramebufferTarget.Framebuffer,
                        FramebufferSlot.StencilAttachment,
                        TextureTarget.Texture2D,
                        depthTextureId,
                        0);
                    break;

                case SurfaceFormat.Depth:
                    GL.FramebufferTexture2D(
                        FramebufferTarget.Framebuffer,
                        FramebufferSlot.DepthAttachment,
                        TextureTarget.Texture2D,
                        depthTextureId,
                        0);
                    break;
            }

            return id;
        }

        /// <summary>
        /// Switches the active unit to the given one and leaves it there. The texture is unbound
        /// only if it is what that unit currently holds, so a different texture bound there is left
        /// alone.
        /// </summary>
        public static void UnbindTexture(GetPName binding, TextureTarget target, int textureId, int unit)
        {
            GL.ActiveTexture(TextureUnit.Texture0 + unit);
            GL.GetInteger(binding, out int currentTexture);
            if (currentTexture == textureId)
                GL.BindTexture(target, 0);
        }

        public static void DeleteTexture(GetPName binding, TextureTarget target, int textureId, int unit)
        {
            UnbindTexture(binding, target, textureId, unit);
            GL.DeleteTextures(1, ref textureId);
        }

        public static void DeleteRenderTarget(int targetId)
        {
            GL.DeleteFramebuffers(1, ref targetId);
        }

        // Sets texture parameters for current texture id
        public static void TextureParameters(
            TextureTarget target,
            TextureMinFilter minFilter,
            TextureMagFilter magFilter,
            TextureWrapMode modeU,
            TextureWrapMode modeV,
            int mipLevels)
        {
            // With exactly one mip level, the bits 0x0102 are cleared from the min filter value.
            // With more levels the mask is ~0, and the value passes through unchanged.
            GL.TexParameter(
                target,
                TextureParameterName.TextureMinFilter,
                (int)minFilter & ~((mipLevels == 1) ? 0x0102 : 0));
            GL.TexParameter(
                target,
                TextureParameterName.TextureMagFilter,
                (int)magFilter);
            GL.TexParameter(
                target,
                TextureParameterName.TextureWrapS,
                (int)modeU);
            GL.TexParameter(
                target,
                TextureParameterName.TextureWrapT,
                (int)modeV);
        }

        /// <summary>
        /// Does nothing when the device has no debug label support.
        /// </summary>
        public static void SetDebugLabel(IGraphicsDevice device, int id, string label)
        {
            var debugLabel = ((OpenGlGraphicsDevice)device).DeviceSpecific.DebugLabel;
            debugLabel?.SetObjectLabel((int)ObjectLabelIdentifier.Texture, id, label);
        }

        public static string GetDebugLabel(IGraphicsDevice device, int id)
        {
            var debugLabel = ((OpenGlGraphicsDevice)device).DeviceSpecific.DebugLabel;
            // Returns an empty string when debug labels are not supported.
            return debugLabel != null ? debugLabel.GetObjectlabel((int)ObjectLabelIdentifier.Texture, id) : string.Empty;
        }
    }
}
