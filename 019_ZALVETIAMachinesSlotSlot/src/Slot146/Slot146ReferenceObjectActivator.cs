/*
 * Reference-object activator that ignores the caller's offset. On deinitialization, it posts the
 * naming convention's stop state to the referenced object's first child and empties the renderer's
 * rendered objects before the base cleanup.
 */
using ZALVETIA.Machines.Slot.ReferenceAnticipators;
using ZALVETIA.Machines.Slot.Slot.Slot135.ReferenceAnimathion;
using ZALVETIA.Machines.Shared.Slot.Common.ReferenceObjects;
using ContentSystem.Scenes;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot146
{
    internal class Slot146ReferenceObjectActivator : ReferenceObjectActivator
    {
        public Slot146ReferenceObjectActivator(AnimationNameConvention animationConvention) : base(animationConvention)
        {
        }

        public override void Initialize(GameComponent referencedObject, IMovableReferenceRenderer render, Vector2D offset, SceneVersion version)
        {
            // Always passes Vector2D.Zero, so the offset argument has no effect.
            base.Initialize(referencedObject, render, Vector2D.Zero, version);
        }

        public override void Deinitialize()
        {
            var anticipatorObject = _referencedObject.GetChildren()[0];
            if (anticipatorObject != null)
            {
                // Posted before the rendered list is cleared and before the base deinitializes.
                anticipatorObject.PostStateMachineEvent(_animationConvention.GetStopStateName());
            }
            // Cleared ahead of base.Deinitialize, so the base runs with an empty rendered list.
            _render.RenderedObjects.Clear();
            base.Deinitialize();
        }
    }
}
