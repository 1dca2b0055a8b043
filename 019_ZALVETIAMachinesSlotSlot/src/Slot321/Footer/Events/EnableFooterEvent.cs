/*
 * Empty message type that Slot321PortraitFooter handles by unlocking the footer and returning it
 * to idle.
 */
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot321.Footer.Events
{
    [Obsolete("Do not use events for controlling footer state")]
    public class EnableFooterEvent
    {
    }
}
