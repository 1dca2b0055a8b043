namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Wheel.UiControl
{
    using Evtero.Scene.V3;
    using Slots.Common.Scene.Resources;

    /// <summary>
    /// The 22-wedge wheel: the 16-wedge wheel's form with wedge_1 to wedge_22, in its own scene.
    /// </summary>
    [SceneResource("InfinityCommon/BoardCommon/sceneWheel22.object", SceneAspect.Resolution)]
    public class Wedge22WheelUiControl : Wedge16WheelUiControl
    {
        protected override int WedgeCount => 22;

        public Wedge22WheelUiControl(AbstractNode node) : base(node)
        {
        }
    }
}
