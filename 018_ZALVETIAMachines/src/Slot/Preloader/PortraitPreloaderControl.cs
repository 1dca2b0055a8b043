using Evtero;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.Preloader
{
    /// <summary>
    /// The loading scene of a slot laid out upright (153's, 162's builders make it): the machine's own portrait loading
    /// scene, its progress shown as the landscape one's (those builders are its only callers).
    /// </summary>
    public class PortraitPreloaderControl : PreloaderControl
    {
        public PortraitPreloaderControl(Game game, SceneObject scene) : base(game, scene)
        {
        }
    }
}
