using Evtero;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot153
{
    /// <summary>
    /// Centres the slot's scene across the screen (see its base); its machines' own centerings (174's) centre only
    /// their regular slot, by the bounds node that frames it.
    /// </summary>
    public class Slot153SlotCenteringComponent : SlotCenteringComponent
    {
        /// <summary>Moves the scene across so that its node <paramref name="boundsId"/> stands in the screen's middle.</summary>
        protected void CenterRegularSlot(GameComponent scene, string boundsId)
        {
            var screen = ZALVETIA.Machines.Shared.Utils.CoordinateSystem;
            var bounds = scene.FindById(boundsId);
            var model = scene.GetTransformModel();
            model.Position = new Vector2D(
                screen.X + (screen.Width - bounds.GetSize().Width) * 0.5f - bounds.GetTransformModel().Position.X,
                model.Position.Y);
        }
    }
}
