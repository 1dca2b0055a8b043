using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UserInterface.Contests.Panels
{
    /// <summary>
    /// The contest's sign-in part: the button that connects the user, so that the contest can rank them.
    /// </summary>
    public class ContestLoginUiControl : Slots.Common.Screen.UiControl
    {
        protected ButtonNode _fbButton;

        public ContestLoginUiControl(AbstractNode root)
            : base(root)
        {
        }

        public ButtonNode LoginButton => _fbButton;

        protected override void InitializeComponents()
        {
            _fbButton = _sceneObject.FindById<ButtonNode>("FbButton");
            base.InitializeComponents();
        }
    }
}
