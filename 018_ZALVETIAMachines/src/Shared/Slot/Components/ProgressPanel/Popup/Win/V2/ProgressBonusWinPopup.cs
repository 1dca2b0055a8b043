/*
 * Shows the bonus prize and its formula on a V2 scene popup, and finishes the popup's show task
 * when the player clicks any button. The constructor finds the buttons and subscribes to them
 * once, WithParams fills in the texts, and Dispose unsubscribes the same buttons.
 */
using System.Collections.Generic;
using ContentSystem.Scenes;
using Evtero;
using Evtero.Scene.V2.Widgets;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;

namespace ZALVETIA.Machines.Shared.Slot.Components.ProgressPanel.Popup.Win.V2
{
    /// <summary>
    /// The win popup (V2 scene) after a progress panel's bonus: the prize ("totalwin_text") and how it came
    /// ("formula_text": the pool times the multiplier), done when one of its buttons is clicked.
    /// </summary>
    public class ProgressBonusWinPopup : BaseSlotPopup
    {
        public const string TotalWinTextId = "totalwin_text";
        public const string FormulaTextId = "formula_text";

        private readonly List<AbstractButton> _buttons;

        public ProgressBonusWinPopup(Game game, IResourceFactory resourceFactory, SceneVersion version, string scenePath)
            : base(game, resourceFactory, scenePath, version)
        {
            // Only the buttons in the scene at construction are collected, and Dispose
            // unsubscribes exactly this list.
            _buttons = SceneObject.FindByType<AbstractButton>();
            _buttons.ForEach(button => button.Clicked += OnButtonClicked);
        }

        public virtual ProgressBonusWinPopup WithParams(double multiplier, double progressivePrize, double winAmount)
        {
            var prize = StringFormater.StringSeparatedByCommaFromNumber(progressivePrize);
            // Each text node is looked up by id, and a scene without that node just skips its text
            // rather than failing.
            SceneObject.BfSearch<Evtero.Components.GameComponent>(TotalWinTextId)?.ChangeText(prize);
            // The formula reads as win amount, multiplier and prize, e.g. winAmount 1000,
            // multiplier 5 and progressivePrize 5000 give the two amounts as the formatter renders
            // them around "X 5=", with the multiplier written by default double formatting.
            SceneObject.BfSearch<Evtero.Components.GameComponent>(FormulaTextId)?.ChangeText(
                $"{StringFormater.StringSeparatedByCommaFromNumber(winAmount)} X {multiplier}={prize}");
            return this;
        }

        private void OnButtonClicked()
        {
            // TrySetResult makes a second click, or a click after the show has already ended, do
            // nothing instead of throwing.
            ShowCompletionSource.TrySetResult(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaching the same handler from every collected button means disposed popups no
                // longer react to clicks.
                _buttons.ForEach(button => button.Clicked -= OnButtonClicked);
            }

            base.Dispose(disposing);
        }
    }
}
