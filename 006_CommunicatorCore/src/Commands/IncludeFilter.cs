/*
 * Bit flags that StringEnumConverter serializes as names. Composite members OR single bits
 * together; for example, All = 119 = 1+2+4+16+32+64 holds every flag except VisibilityActual (8).
 */
namespace Communicator.Core.Commands
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    [Flags]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum IncludeFilter
    {
        Scenes = 1,
        States = 2,
        Actions = 4,

        ComponentAll = 0x07,

        VisibilityActual = 8,

        PropertyBasic = 16,
        PropertyExtra = 32,
        PropertyAll = 48,
        Recursive = 64,

        All = 119,
    }
}
