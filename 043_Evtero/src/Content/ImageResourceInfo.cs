/*
 * Describes an image resource by type, name and decode options, so it equals another resource only
 * when that is an ImageResourceInfo with equal options and equal base identity.
 */
using Evtero.Images;
using System;

namespace Evtero.Content
{
    public class ImageResourceInfo : ResourceInfo
    {
        public readonly ImageOption Options;
        public ImageResourceInfo(Type type, string name, ImageOption options)
            : base(type, name)
        {
            this.Options = options;
        }

        public override bool Equals(ResourceInfo other)
        {
            if (other is ImageResourceInfo r)
            {
                return Options.Equals(r.Options) && base.Equals(other);
            }

            return false;
        }
    }
}
