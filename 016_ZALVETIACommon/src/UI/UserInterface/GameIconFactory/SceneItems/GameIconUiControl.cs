using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.GameIconFactory.SceneItems
{
    /// <summary>
    /// A machine's icon button ({1} the icon type's text, {2} the game sub type id; an empty id names
    /// the default icon that a downloaded image is shown in). The button holds the default picture
    /// (DefaultSpr), the holder of the downloaded one (IconSpr) and the loader (Loader).
    /// </summary>
    [SceneResource("Lobby/GameIcons/{1}/icon{2}.object")]
    public class GameIconUiControl : UiControl
    {
        protected ButtonNode _button;

        public GameIconUiControl(AbstractNode root) : base(root)
        {
        }

        public ButtonNode Button => _button;

        protected override void InitializeComponents()
        {
            _button = _sceneObject as ButtonNode ?? _sceneObject.FindById<ButtonNode>("Button");
            base.InitializeComponents();
        }
    }
}
