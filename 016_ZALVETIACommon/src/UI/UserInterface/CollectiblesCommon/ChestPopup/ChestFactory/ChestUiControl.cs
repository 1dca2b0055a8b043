using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.ChestPopup.ChestFactory
{
    /// <summary>
    /// A chest of the collectibles' chest popups, its scene keyed by the chest's id (see
    /// ChestTypeFactory): one animation node that the chest plays when it opens, as the star
    /// converter's chests do.
    /// </summary>
    [SceneResource("Collectibles/ChestPopup/Chests/chest{1}.object")]
    public class ChestUiControl : UiControl, IBaseChest
    {
        public static class States
        {
            public const string Default = "default";
            public const string Anim = "anim";
        }

        protected ControlNode _chestAnim;

        public ChestUiControl(AbstractNode rootNode) : base(rootNode) { }

        public void AnimateChest()
        {
            _chestAnim.StateMachine.SendEvent(States.Anim);
        }

        protected override void InitializeComponents()
        {
            _chestAnim = _sceneObject.FindById<ControlNode>("chestAnim");
            base.InitializeComponents();
        }
    }
}
