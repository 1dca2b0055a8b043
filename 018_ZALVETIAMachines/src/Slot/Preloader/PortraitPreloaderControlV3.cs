using Evtero;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Preloader
{
    /// <summary>
    /// The upright loading scene of a slot whose scenes are of the newer form (174's builder makes it): its progress shown
    /// as the other loading scenes' (that builder is its only caller).
    /// </summary>
    public class PortraitPreloaderControlV3 : PreloaderControl
    {
        public PortraitPreloaderControlV3(Game game, AbstractNode scene) : base(game, scene)
        {
        }
    }
}
