/*
 * When the game scene loads, shifts it horizontally to the middle of the shared coordinate
 * system's width, keeping its vertical position.
 */
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>Centres the slot's scene across the screen the game draws on.</summary>
    public class SlotCenteringComponent : SlotComponent
    {
        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            var screen = ZALVETIA.Machines.Shared.Utils.CoordinateSystem;
            var model = scene.GetTransformModel();
            // E.g. screen X 0, width 1920, scene width 1280: X = 0 + (1920 − 1280) × 0.5 = 320; a
            // scene wider than the screen gets a smaller X.
            model.Position = new Vector2D(screen.X + (screen.Width - scene.GetSize().Width) * 0.5f, model.Position.Y);
        }
    }
}
