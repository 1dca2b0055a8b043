using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace Slots.Common.SlotUi.Footer
{
    /// <summary>
    /// The footer's scene under a slot: its buttons, the texts that show the bet and the win, and the holders that
    /// other parts (collectibles, the upgrade button's tooltip, flying wins) are put into. A node the scene lacks is null.
    /// </summary>
    public interface ISlotFooter
    {
        /// <summary>
        /// The node that stands for the footer where it is placed: the footer scene's root, SceneObject itself (the older
        /// video slot puts the one on its tickable across a pause and takes the other off).
        /// </summary>
        ContainerNode RootComponent { get; }

        /// <summary>The footer scene's root node.</summary>
        AbstractNode SceneObject { get; }

        BitmapTextNode WinText { get; }

        BitmapTextNode TotalBetText { get; }

        BitmapTextNode FreeSpinsText { get; }

        ControlNode WinHolder { get; }

        ControlNode FreeSpinHolder { get; }

        ControlNode BorderIndicator { get; }

        ControlNode CollectiblesHolder { get; }

        ControlNode UpgradeBtnInfoTooltipHolder { get; }

        ButtonNode SpinButton { get; }

        ButtonNode StopButton { get; }

        ButtonNode IncreaseButton { get; }

        ButtonNode DecreaseButton { get; }

        ButtonNode MaxLinesButton { get; }

        ButtonNode PaytableButton { get; }

        ButtonNode UpgradeButton { get; }

        /// <summary>Empties the free spins' count (a slot that shows its own counter leaves the footer's blank).</summary>
        void Indicator_Empty();
    }
}
