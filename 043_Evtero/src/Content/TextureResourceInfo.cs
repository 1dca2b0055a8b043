/*
 * Identifies a texture resource by type, name, decode options and a flag asking for mip
 * generation. TextureReader reads both the options and the flag, and Equals matches only another
 * TextureResourceInfo with the same flag, options and base identity.
 */
using Evtero.Images;
using System;

namespace Evtero.Content
{
    public class TextureResourceInfo : ResourceInfo
    {
        public readonly ImageOption Options;
        public readonly bool GenerateMips;

        public TextureResourceInfo(Type type, string name, ImageOption options, bool generateMips)
            : base(type, name)
        {
            Options = options;
            GenerateMips = generateMips;
        }
        public override bool Equals(ResourceInfo other)
        {
            if (other is TextureResourceInfo r)
            {
                return GenerateMips == r.GenerateMips 
                    && Options.Equals(r.Options) 
                    && base.Equals(other);
            }

            return false;
        }
    }
}
