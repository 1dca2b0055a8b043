using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.GenericAlbum.GroupPages
{
    /// <summary>
    /// A generic album group's background: the buttons to the previous and next group, and the
    /// group's items collected of all ("3/9"), in the state of the group's position.
    /// </summary>
    [SceneResource("GenericAlbum/GroupPages/groupBackground.object", AsyncStates.Resident)]
    public class GenericAlbumDynamicGroupPageBackgroundUiControl : UiControl
    {
        protected ControlNode _positionStates;
        protected BitmapTextNode _itemsAmount;

        public GenericAlbumDynamicGroupPageBackgroundUiControl(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        public ButtonNode LeftBtn { get; private set; }

        public ButtonNode RightBtn { get; private set; }

        /// <summary>
        /// The group's position state (such as "first" or "last", as the page names it) and its
        /// items collected of all.
        /// </summary>
        public void UpdateItemsAmount(string positionState, int itemsAmount, int collectedItemsAmount)
        {
            _positionStates.StateMachine.SendEvent(positionState);
            _itemsAmount.TextRenderer.Text = collectedItemsAmount + "/" + itemsAmount;
        }

        protected override void InitializeComponents()
        {
            _positionStates = _sceneObject.FindById<ControlNode>("positionStates");
            _itemsAmount = _sceneObject.FindById<BitmapTextNode>("itemsAmount");
            LeftBtn = _sceneObject.FindById<ButtonNode>("leftBtn");
            RightBtn = _sceneObject.FindById<ButtonNode>("rightBtn");
            base.InitializeComponents();
        }
    }
}
