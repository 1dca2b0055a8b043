/*
 * Turns a SamplerDescription into GL values once: the minification and magnification filters, a
 * wrap mode for U and for V, and the mip LOD bias as given. No wrap mode is kept for a third axis.
 * The context handlers are empty because the fields are plain read-only values.
 */
using Evtero.Graphics;
using Evtero.Graphics.States;
using OpenTK.Graphics.ES20;


namespace Evtero.Internal.OpenGL.States
{
    public class OpenGlSamplerState : SamplerState
    {
        public readonly TextureMinFilter MinFilter;
        public readonly TextureMagFilter MagFilter;
        public readonly TextureWrapMode AddressModeU;
        public readonly TextureWrapMode AddressModeV;
        public readonly float MipLodBias;

        public OpenGlSamplerState(IGraphicsDevice device, SamplerDescription description) : base(device, description)
        {
            MinFilter = OpenGlHelper.MinFilter2Gl(description.MinFilter);
            MagFilter = OpenGlHelper.MagFilter2Gl(description.MagFilter);
            AddressModeU = OpenGlHelper.AddressMode2Gl(description.AddressModeU);
            AddressModeV = OpenGlHelper.AddressMode2Gl(description.AddressModeV);
            MipLodBias = description.MipLodBias;
        }


        protected override void OnContextLost()
        {
        }

        protected override void OnContextReady()
        {
        }
    }
}
