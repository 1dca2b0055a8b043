/*
 * Texture options that can be combined; for example, Scale with GenerateMips gives 5.
 */
using System;

namespace Evtero.Resource.Package
{
    [Flags]
    public enum TextureOptionFlags
    {
        None = 0,
        Scale = 1,
        Proportional = 2,
        GenerateMips = 4
    }
}
