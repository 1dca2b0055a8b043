using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Machines.Shared.Slot.Components.ProgressPanel.Popup.Win.V3
{
    /// <summary>
    /// The win popup (V3 scene, the progress bar's win popup that 97's V2 bonus loads too) after a progress
    /// panel's bonus: the prize ("totalwin_text") and how it came ("formula_text": the pool times the
    /// multiplier); it closes when one of its buttons is clicked.
    /// </summary>
    [SceneResource("slot/popups/progressbar/win/scene.object")]
    public class ProgressBonusWinPopup : PopupV3Base<bool>
    {
        public const string TotalWinTextId = "totalwin_text";
        public const string FormulaTextId = "formula_text";

        public ProgressBonusWinPopup(ContainerNode node) : base(node)
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
            foreach (var button in _sceneObject.FindByType<ButtonNode>())
            {
                button.Clicked += () => Close(true);
            }
        }

        public virtual ProgressBonusWinPopup WithParams(double multiplier, double progressivePrize, double winAmount)
        {
            var prize = StringFormater.StringSeparatedByCommaFromNumber(progressivePrize);
            SetText(TotalWinTextId, prize);
            SetText(FormulaTextId, $"{StringFormater.StringSeparatedByCommaFromNumber(winAmount)} X {multiplier}={prize}");
            return this;
        }

        private void SetText(string id, string text)
        {
            var textNode = BfSearch<BitmapTextNode>(id);
            if (textNode != null)
            {
                textNode.TextRenderer.Text = text;
            }
        }
    }
}
