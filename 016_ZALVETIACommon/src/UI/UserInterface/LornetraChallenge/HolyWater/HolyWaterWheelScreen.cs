using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.HolyWater
{
    /// <summary>
    /// The board game's holy water wheel, in the scene its caller names. Scene path in the forms
    /// beside it (invented).
    /// </summary>
    [DynamicSceneResource("{LornetraBoardGame}/HolyWater/{Scene}.object")]
    public class HolyWaterWheelScreen : UiControl
    {
        public HolyWaterWheelScreen(AbstractNode rootNode) : base(rootNode)
        {
        }
    }
}
