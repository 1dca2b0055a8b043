/*
 * Draws its listed reference objects; RendererObject is what joins the scene.
 */
using System.Collections.Generic;
using Evtero.Components;

namespace ZALVETIA.Machines.Shared.Slot.Common.ReferenceObjects
{
    public interface IMovableReferenceRenderer
    {
        List<ReferenceSceneObject> RenderedObjects { get; }

        GameComponent RendererObject { get; }
    }
}
