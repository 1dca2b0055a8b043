using System.Linq;
using ReelsEngine.V2ToV3Migration;
using Evtero.Scene.V1;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// As the slot closes, the videos in the icons (0 up to the count given) are hidden and deinitialized, ahead of
    /// the other components when a builder puts it first (as 122's does).
    /// </summary>
    internal class DeinitializeIconsVideoComponent : EnvironmentComponent
    {
        private readonly int _iconsCount;

        public DeinitializeIconsVideoComponent(int iconsCount)
        {
            _iconsCount = iconsCount;
        }

        public override void Deinitialize()
        {
            var iconModel = MachineEnvironment.IconModel;
            for (var i = 0; i < _iconsCount; i++)
            {
                var icon = iconModel?.Icon(i, true);
                if (icon == null)
                    continue;
                foreach (var video in icon.FindByType<Evtero.Components.GameComponent>().Where(c => c is VideoSceneObject || c is BaseVideoSceneObject))
                {
                    video.Visible = false;
                    video.Deinitialize();
                }
            }
            base.Deinitialize();
        }
    }
}
