/*
 * Shows a numeric unlock level in the levelTxt bitmap text node of the shared level scene object.
 * Level is write-only and sets the text from the integer's ToString(), so InitializeComponents
 * must have found _levelTxt first.
 */
namespace ZALVETIA.Common.UI.UserInterface.LobbyCustomization {
  using Evtero.Scene.V3;
  using Evtero.Scene.V3.Layout;
  using Slots.Common.Scene.Resources;
  using Slots.Common.Screen;

  [NotUniquePerMoment(10)]
  [SceneResource("LobbyCustomization/SharedAssets/level.object")]
  public class TooltipUnlockLevelTextUiControl :
      LayoutElementUiControl {
    protected MultilineBitmapTextNode _levelTxt;

    public int Level {
      // For example, 25 becomes "25".
      set =>  _levelTxt.TextRenderer.Text = value.ToString();
    }

    public TooltipUnlockLevelTextUiControl(BoundsLayoutElementNode rootNode) : base(rootNode) { }
    
    protected override void InitializeComponents() {
            _levelTxt = _sceneObject.FindById<MultilineBitmapTextNode>("levelTxt");
      base.InitializeComponents();
    }
  }
}
