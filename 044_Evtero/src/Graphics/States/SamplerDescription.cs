/*
 * Holds texture filtering, the U and V address modes and a mip level-of-detail bias. Six presets
 * cover linear or nearest filtering combined with wrap, clamp or mirror addressing. Each preset
 * uses one filter for both minification and magnification and one address mode for both axes.
 */
namespace Evtero.Graphics.States
{
    public struct SamplerDescription
    {
        public TextureFilter MinFilter;
        public TextureFilter MagFilter;

        public TextureAddressMode AddressModeU;
        public TextureAddressMode AddressModeV;

        /// <summary>
        /// Every preset leaves this at 0, since none of their initializers sets it, while the copy
        /// constructor sets it to -1.
        /// </summary>
        public float MipLodBias;

        /// <summary>
        /// Copies the filters and address modes but does not take MipLodBias from the source. A
        /// copy of a preset therefore differs from the preset in that field.
        /// </summary>
        public SamplerDescription(SamplerDescription texParam)
        {
            MinFilter = texParam.MinFilter;
            MagFilter = texParam.MagFilter;
            AddressModeU = texParam.AddressModeU;
            AddressModeV = texParam.AddressModeV;
            MipLodBias = -1;
        }

        public static readonly SamplerDescription LinearWrap = new SamplerDescription()
        {
            MinFilter = TextureFilter.LinearMipNearest,
            MagFilter = TextureFilter.LinearMipNearest,
            AddressModeU = TextureAddressMode.Wrap,
            AddressModeV = TextureAddressMode.Wrap
        };

        public static readonly SamplerDescription LinearClamp = new SamplerDescription()
        {
            MinFilter = TextureFilter.LinearMipNearest,
            MagFilter = TextureFilter.LinearMipNearest,
            AddressModeU = TextureAddressMode.Clamp,
            AddressModeV = TextureAddressMode.Clamp
        };

        public static readonly SamplerDescription LinearMirror = new SamplerDescription()
        {
            MinFilter = TextureFilter.LinearMipNearest,
            MagFilter = TextureFilter.LinearMipNearest,
            AddressModeU = TextureAddressMode.Mirror,
            AddressModeV = TextureAddressMode.Mirror
        };

        public static readonly SamplerDescription NearestWrap = new SamplerDescription()
        {
            MinFilter = TextureFilter.NearestMipNearest,
            MagFilter = TextureFilter.NearestMipNearest,
            AddressModeU = TextureAddressMode.Wrap,
            AddressModeV = TextureAddressMode.Wrap
        };

        public static readonly SamplerDescription NearestClamp = new SamplerDescription()
        {
            MinFilter = TextureFilter.NearestMipNearest,
            MagFilter = TextureFilter.NearestMipNearest,
            AddressModeU = TextureAddressMode.Clamp,
            AddressModeV = TextureAddressMode.Clamp
        };

        public static readonly SamplerDescription NearestMirror = new SamplerDescription()
        {
            MinFilter = TextureFilter.NearestMipNearest,
            MagFilter = TextureFilter.NearestMipNearest,
            AddressModeU = TextureAddressMode.Mirror,
            AddressModeV = TextureAddressMode.Mirror
        };
    }
}
