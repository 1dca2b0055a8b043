/*
 * Caches device state objects and plain-colour textures by description. Each manager gives its
 * base class a comparer, and the fields that comparer checks decide which descriptions share one
 * object. Each CreateResource override builds the object for a description that has none yet. The
 * three state managers request their common states in their constructors and keep them in readonly
 * fields. TextureManager instead builds a texture whose every pixel holds one colour value.
 */
using System.Collections.Generic;
using Evtero.Graphics.States;
using Evtero.Threading;
using Evtero.Utils;

namespace Evtero.Graphics
{
    /// <summary>
    /// Keeps one device state object per description: equal descriptions share a state, made on
    /// the device's thread at the first request.
    /// </summary>
    public abstract class AbstractStatesManager<TState, TDescription> : AbstractResourceManager<TState, TDescription>
        where TState : GraphicsObject where TDescription : struct
    {
        /// <summary>
        /// The device that the CreateResource overrides build states on.
        /// </summary>
        public readonly IGraphicsDevice Device;

        /// <summary>
        /// The comparer goes to the base class, which matches descriptions with it, so its Equals
        /// and GetHashCode must agree.
        /// </summary>
        protected AbstractStatesManager(IThreadEnvironment environment, IGraphicsDevice device,
            IEqualityComparer<TDescription> comparer) : base(environment, comparer)
        {
            Device = device;
        }
    }

    public class BlendDescriptionComparer : IEqualityComparer<BlendDescription>
    {
        public bool Equals(BlendDescription x, BlendDescription y)
        {
            // Two blend descriptions share a state only when all eight of these fields match.
            return x.Enable == y.Enable
                   && x.BlendFunction == y.BlendFunction
                   && x.BlendAlphaFunction == y.BlendAlphaFunction
                   && x.SourceBlendFactor == y.SourceBlendFactor
                   && x.SourceAlphaBlendFactor == y.SourceAlphaBlendFactor
                   && x.DestinationBlendFactor == y.DestinationBlendFactor
                   && x.DestinationAlphaBlendFactor == y.DestinationAlphaBlendFactor
                   && x.ColorWriteMask == y.ColorWriteMask;
        }

        public int GetHashCode(BlendDescription obj)
        {
            // Each field is XORed in at its own shift: Enable at bit 0, BlendFunction from bit 1,
            // the factors four bits apart, and ColorWriteMask from bit 23. For example, Enable
            // true with BlendFunction 1 gives 1 ^ 2 = 3 before the other terms. Larger enum values
            // overlap the next range, which only adds collisions, since Equals still decides
            // matches.
            return (obj.Enable ? 1 : 0)
                   ^ ((int)obj.BlendFunction << 1)
                   ^ ((int)obj.BlendAlphaFunction << 4)
                   ^ ((int)obj.SourceBlendFactor << 7)
                   ^ ((int)obj.SourceAlphaBlendFactor << 11)
                   ^ ((int)obj.DestinationBlendFactor << 15)
                   ^ ((int)obj.DestinationAlphaBlendFactor << 19)
                   ^ ((int)obj.ColorWriteMask << 23);
        }
    }

    public class BlendStatesManager : AbstractStatesManager<BlendState, BlendDescription>
    {
        /// <summary>
        /// Requested once in the constructor, so callers reuse these objects; RenderSupport takes
        /// AlphaBlend as its default blend state.
        /// </summary>
        public readonly BlendState AlphaBlend, NonPremultAlphaBlend, Disabled, DisabledWriteMaskNone;

        public BlendStatesManager(IThreadEnvironment environment, IGraphicsDevice device)
            : base(environment, device, StaticSingleton<BlendDescriptionComparer>.Instance)
        {
            AlphaBlend = GetResource(in BlendDescription.AlphaBlend);
            NonPremultAlphaBlend = GetResource(in BlendDescription.NonPremultAlphaBlend);
            Disabled = GetResource(in BlendDescription.Disabled);
            DisabledWriteMaskNone = GetResource(in BlendDescription.DisabledWriteMaskNone);
        }

        protected override BlendState CreateResource(ref BlendDescription description)
        {
            // The device builds the object; the manager keeps it for later requests with an equal
            // description.
            return Device.CreateBlendState(description);
        }
    }

    public class SamplerDescriptionComparer : IEqualityComparer<SamplerDescription>
    {
        public bool Equals(SamplerDescription x, SamplerDescription y)
        {
            // Five fields decide whether two sampler descriptions share a state.
            return x.MinFilter == y.MinFilter && x.MagFilter == y.MagFilter
                   && x.AddressModeU == y.AddressModeU && x.AddressModeV == y.AddressModeV
                   && x.MipLodBias == y.MipLodBias;
        }

        public int GetHashCode(SamplerDescription obj)
        {
            // MinFilter takes bits 0 to 3, MagFilter starts at bit 4, and AddressModeU and
            // AddressModeV start at bits 8 and 12. MipLodBias's own hash is XORed in last. For
            // example, MinFilter 1 and MagFilter 1 give 1 ^ 16 = 17 before the other terms.
            return (int)obj.MinFilter ^ ((int)obj.MagFilter << 4) ^ ((int)obj.AddressModeU << 8)
                   ^ ((int)obj.AddressModeV << 12) ^ obj.MipLodBias.GetHashCode();
        }
    }

    public class SamplerStatesManager : AbstractStatesManager<SamplerState, SamplerDescription>
    {
        /// <summary>
        /// LinearClamp is the sampler that RenderSupport uses as its default.
        /// </summary>
        public readonly SamplerState LinearClamp, LinearWrap, NearestClamp, NearestWrap;

        public SamplerStatesManager(IThreadEnvironment environment, IGraphicsDevice device)
            : base(environment, device, StaticSingleton<SamplerDescriptionComparer>.Instance)
        {
            LinearClamp = GetResource(in SamplerDescription.LinearClamp);
            LinearWrap = GetResource(in SamplerDescription.LinearWrap);
            NearestClamp = GetResource(in SamplerDescription.NearestClamp);
            NearestWrap = GetResource(in SamplerDescription.NearestWrap);
        }

        protected override SamplerState CreateResource(ref SamplerDescription description)
        {
            return Device.CreateSamplerState(description);
        }
    }

    public class DepthStencilDescriptionComparer : IEqualityComparer<DepthStencilDescription>
    {
        public bool Equals(DepthStencilDescription x, DepthStencilDescription y)
        {
            // All eleven depth and stencil fields must match for two descriptions to share a
            // state.
            return x.DepthEnable == y.DepthEnable && x.DepthWriteEnable == y.DepthWriteEnable
                   && x.DepthFunction == y.DepthFunction && x.StencilEnable == y.StencilEnable
                   && x.ReferenceValue == y.ReferenceValue && x.StencilMask == y.StencilMask
                   && x.StencilWriteMask == y.StencilWriteMask && x.Fail == y.Fail && x.ZFail == y.ZFail
                   && x.ZPass == y.ZPass && x.StencilFunction == y.StencilFunction;
        }

        public int GetHashCode(DepthStencilDescription obj)
        {
            // StencilWriteMask is compared in Equals but is left out of the hash, and equal
            // descriptions still get equal hashes. StencilMask goes in unshifted, over the low
            // bits. For example, both depth flags true with DepthFunction 3 give 1 ^ 2 ^ 12 = 15.
            return (obj.DepthEnable ? 1 : 0) ^ (obj.DepthWriteEnable ? 2 : 0) ^ ((int)obj.DepthFunction << 2)
                   ^ (obj.StencilEnable ? 64 : 0) ^ (obj.ReferenceValue << 7) ^ (int)obj.StencilMask
                   ^ ((int)obj.Fail << 16) ^ ((int)obj.ZFail << 20) ^ ((int)obj.ZPass << 24)
                   ^ ((int)obj.StencilFunction << 28);
        }
    }

    public class DepthStencilStatesManager : AbstractStatesManager<DepthStencilState, DepthStencilDescription>
    {
        /// <summary>
        /// Disabled is the state RenderSupport uses as its default depth stencil state.
        /// </summary>
        public readonly DepthStencilState Disabled, DepthLess, StencilAlwaysReplace, StencilNotEqualKeep;

        public DepthStencilStatesManager(IThreadEnvironment environment, IGraphicsDevice device)
            : base(environment, device, StaticSingleton<DepthStencilDescriptionComparer>.Instance)
        {
            Disabled = GetResource(in DepthStencilDescription.Disabled);
            DepthLess = GetResource(in DepthStencilDescription.DepthLess);
            StencilAlwaysReplace = GetResource(in DepthStencilDescription.StencilAlwaysReplace);
            StencilNotEqualKeep = GetResource(in DepthStencilDescription.StencilNotEqualKeep);
        }

        protected override DepthStencilState CreateResource(ref DepthStencilDescription description)
        {
            return Device.CreateDepthStencilState(description);
        }
    }

    /// <summary>
    /// Plain textures of one colour, by size, colour and premultiplication.
    /// </summary>
    public class TextureManager : AbstractResourceManager<Texture2D, TextureDescription>
    {
        /// <summary>
        /// The device on which the filled textures are created.
        /// </summary>
        public readonly IGraphicsDevice Device;

        public TextureManager(IThreadEnvironment environment, IGraphicsDevice device)
            : base(environment, StaticSingleton<TextureDescriptionComparer>.Instance)
        {
            Device = device;
        }

        /// <summary>
        /// Builds width times height copies of one packed pixel and uploads them. With
        /// Premultiplied set, each colour channel is scaled by alpha with truncating integer
        /// division. For example, (200, 100, 0, 128) becomes (100, 50, 0, 128), since 200 * 128 /
        /// 255 is 100.39.
        /// </summary>
        protected override unsafe Texture2D CreateResource(ref TextureDescription description)
        {
            int width = description.Size.Width;
            int height = description.Size.Height;
            var color = description.Color;
            if (description.Premultiplied)
                color = new Color((byte)(color.R * color.A / 255), (byte)(color.G * color.A / 255),
                    (byte)(color.B * color.A / 255), color.A);
            // Rgba8888 keeps the bytes R, G, B, A in memory order.
            uint pixel = (uint)(color.R | (color.G << 8) | (color.B << 16) | (color.A << 24));
            var pixels = new uint[width * height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = pixel;
            // The pointer stays valid only inside the fixed block, so the texture is created
            // within it.
            fixed (uint* data = pixels)
            {
                // The premultiplied flag is passed on, so the texture knows whether its colour was
                // scaled above.
                return Device.CreateTexture<Texture2D>(SurfaceFormat.Rgba8888, width, height,
                    description.Premultiplied, new System.IntPtr(data));
            }
        }
    }

    public class TextureDescriptionComparer : IEqualityComparer<TextureDescription>
    {
        public bool Equals(TextureDescription x, TextureDescription y)
        {
            // A texture is shared only when size, colour and premultiplication all match.
            return x.Size.Width == y.Size.Width && x.Size.Height == y.Size.Height && x.Color == y.Color
                   && x.Premultiplied == y.Premultiplied;
        }

        public int GetHashCode(TextureDescription obj)
        {
            // Width goes in unshifted and Height is shifted by 12; premultiplication sets bit 30.
            // For example, a 4 by 4 texture that is not premultiplied gives 4 ^ 16384 = 16388
            // before the colour hash.
            return obj.Size.Width ^ (obj.Size.Height << 12) ^ obj.Color.GetHashCode() ^ (obj.Premultiplied ? 1 << 30 : 0);
        }
    }
}
