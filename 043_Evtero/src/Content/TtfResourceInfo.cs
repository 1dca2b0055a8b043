/*
 * Names a TrueType resource together with a premultiplied-alpha flag, and equals only another
 * TtfResourceInfo with the same flag and base identity.
 */
using System;

namespace Evtero.Content
{
    public class TtfResourceInfo : ResourceInfo
    {
        public readonly bool PremultAlpha;
        public TtfResourceInfo(Type type, string name, bool premultAlpha)
            : base(type, name)
        {
            this.PremultAlpha = premultAlpha;
        }

        public override bool Equals(ResourceInfo other) => 
            other is TtfResourceInfo r
            && PremultAlpha == r.PremultAlpha
            && base.Equals(other);
    }
}
