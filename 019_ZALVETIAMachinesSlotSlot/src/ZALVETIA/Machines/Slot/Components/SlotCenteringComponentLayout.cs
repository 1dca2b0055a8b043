using Evtero;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>Centres the slot's scene on the screen the game draws on, across and up and down (the machines register it as their slot centering).</summary>
    public class SlotCenteringComponentLayout : ZALVETIA.Machines.Slot.SlotCommon.SlotCenteringComponent
    {
        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            var screen = ZALVETIA.Machines.Shared.Utils.CoordinateSystem;
            var size = scene.GetSize();
            scene.GetTransformModel().Position = new Vector2D(screen.X + (screen.Width - size.Width) * 0.5f,
                screen.Y + (screen.Height - size.Height) * 0.5f);
        }
    }
}
