/*
 * Bit flags that ask the POD scene builder for extra wrapper nodes; All sets both bits.
 */
namespace Evtero.Content
{
    using System;

    [Flags]
    public enum PodBuilderFlags
    {
        None = 0x00,

        AddView = 0x01,

        AddRenderStates = 0x04,

        All = 0x05
    }
}
