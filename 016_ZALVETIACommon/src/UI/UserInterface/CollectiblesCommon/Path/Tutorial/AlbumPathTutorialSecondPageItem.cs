/*
 * A tutorial page for the page1 scene that shows the available step count in goValue inside
 * fakeButton. The factory creates it for index 1 and sets AvailableSteps after creation, which
 * requires InitializeComponents to have found goValue first.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Path.Tutorial
{
    [DynamicSceneResource("{LantavexShow}/PathTutorial/page1.object", SceneAspect.Portrait)]
    public class AlbumPathTutorialSecondPageItem : AlbumPathTutorialPageItem
    {
        protected ControlNode _fakeButton;
        protected BitmapTextNode _goValue;

        public int AvailableSteps
        {
            set { _goValue.TextRenderer.Number = value; }
        }

        public AlbumPathTutorialSecondPageItem(ContainerNode root) : base(root)
        {
        }

        protected override void InitializeComponents()
        {
            // The nodes are found before base.InitializeComponents is called, and goValue is
            // searched inside fakeButton, so fakeButton must be found first.
            _fakeButton = _sceneObject.FindById<ControlNode>("fakeButton");
            _goValue = _fakeButton.FindById<BitmapTextNode>("goValue");
            base.InitializeComponents();
        }
    }
}
