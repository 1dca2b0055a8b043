using ZALVETIA.Machines.Shared.Slot.Common.ReferenceObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot178.Animation.Reference
{
    /// <summary>
    /// One flight of a reference object that is drawn at a fixed angle (degrees) all the way.
    /// </summary>
    public class Slot178ReferenceFlyingObject : ReferenceSceneObject
    {
        public float Angle { get; set; }
    }
}
