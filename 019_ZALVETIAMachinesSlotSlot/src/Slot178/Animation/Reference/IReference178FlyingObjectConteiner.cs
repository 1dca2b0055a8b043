using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot178.Animation.Reference
{
    /// <summary>
    /// A renderer of flying reference objects that keep their own angle.
    /// </summary>
    internal interface IReference178FlyingObjectConteiner
    {
        List<Slot178ReferenceFlyingObject> RenderedObjectsWithAngle { get; }
    }
}
