/*
 * Lets an event hand out an Awaiter through a read-only property.
 */
using System;

namespace ZALVETIA.Machines.Core.EventArgs
{
    public interface IAwaitEvent
    {
        Awaiter Awaiter { get; }
    }
}
