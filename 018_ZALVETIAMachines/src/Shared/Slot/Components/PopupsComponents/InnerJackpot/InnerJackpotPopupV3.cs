using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot
{
    /// <summary>
    /// A jackpot won inside the slot on a V3 scene, its scene named by its creator: its text shows the total win
    /// (SetWin) until its back button closes it; the scene's nodes are InnerJackpotPopup's.
    /// </summary>
    [SceneResource("{0}")]
    public class InnerJackpotPopupV3 : PopupV3Base<bool>
    {
        public InnerJackpotPopupV3(AbstractNode node) : base(node)
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
            var backButton = _sceneObject.FindById<ButtonNode>(InnerJackpotPopup.BackButtonId);
            if (backButton != null)
            {
                backButton.Clicked += () => Close();
            }
        }

        /// <summary>The total win the popup shows.</summary>
        public void SetWin(long totalWin)
        {
            var text = _sceneObject.FindById<BitmapTextNode>(InnerJackpotPopup.TotalWinTextId);
            if (text != null)
            {
                text.TextRenderer.Text = totalWin.ToCommaSeparatedString();
            }
        }
    }
}
