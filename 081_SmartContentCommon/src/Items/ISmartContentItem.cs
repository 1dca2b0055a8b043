/*
 * An ownable, disposable item wrapping a scene node, with a settable sort order.
 */
using System;
using Evtero.Scene.V3;
using SmartContent.Common.Ownership;

namespace SmartContent.Common.Items
{
    public interface ISmartContentItem: IOwnership, IDisposable
    {
        AbstractNode Node { get; }
        int Order { get; set; }
    }
}
