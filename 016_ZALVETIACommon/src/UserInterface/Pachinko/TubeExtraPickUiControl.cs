using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Pachinko
{
    /// <summary>
    /// A tube's extra rush picks reward: shows how many picks the tube gives. The scene name and the
    /// text's id are invented.
    /// </summary>
    [SceneResource("Pachinko/tubeExtraPick.object")]
    public class TubeExtraPickUiControl : UiControl
    {
        [SceneObjectAutoInit]
        protected BitmapTextNode _amountText;

        public TubeExtraPickUiControl(AbstractNode root) : base(root)
        {
        }

        public void SetAmount(int amount)
        {
            _amountText.TextRenderer.Text = amount.ToString();
        }
    }
}
