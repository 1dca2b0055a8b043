/*
 * Ties a landscape slot's footer scene to the footer members the slots use. The control is built
 * over the scene's root container. InitializeComponents then looks up each text, holder and button
 * by its node id and stores it in a property with a private setter. After that, callers reach the
 * nodes only through these properties, and no further lookup is done. Every node property is unset
 * until InitializeComponents has run.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace Slots.Common.SlotUi.Footer.Landscape
{
    /// <summary>The footer of a landscape slot, looked up from its scene by the nodes' ids.</summary>
    [SceneResource("Footer/sceneFooter.object")]
    public class FooterUiControl : UiControl, ISlotFooter
    {
        public FooterUiControl(ContainerNode root) : base(root)
        {
        }

        /// <summary>The footer scene's root, the node the slots place (the same node as SceneObject).</summary>
        public ContainerNode RootComponent => (ContainerNode)_sceneObject;

        /// <summary>
        /// This and the nodes below are assigned only in InitializeComponents.
        /// </summary>
        public BitmapTextNode WinText { get; private set; }

        public BitmapTextNode TotalBetText { get; private set; }

        public BitmapTextNode FreeSpinsText { get; private set; }

        public ControlNode WinHolder { get; private set; }

        public ControlNode FreeSpinHolder { get; private set; }

        public ControlNode BorderIndicator { get; private set; }

        public ControlNode CollectiblesHolder { get; private set; }

        public ControlNode UpgradeBtnInfoTooltipHolder { get; private set; }

        public ButtonNode SpinButton { get; private set; }

        public ButtonNode StopButton { get; private set; }

        public ButtonNode IncreaseButton { get; private set; }

        public ButtonNode DecreaseButton { get; private set; }

        public ButtonNode MaxLinesButton { get; private set; }

        public ButtonNode PaytableButton { get; private set; }

        public ButtonNode UpgradeButton { get; private set; }

        /// <summary>The line the video slots write the scatter's info in.</summary>
        public BitmapTextNode InfoText { get; private set; }

        /// <summary>
        /// Only the free spins' text is blanked. Without a freespins_text node the call changes
        /// nothing.
        /// </summary>
        public void Indicator_Empty()
        {
            if (FreeSpinsText != null)
                FreeSpinsText.TextRenderer.Text = string.Empty;
        }

        /// <summary>
        /// The ids must match the node ids in sceneFooter.object. A node renamed in the scene needs
        /// its id changed here too, or its property is left without a node.
        /// </summary>
        protected override void InitializeComponents()
        {
            WinText = _sceneObject.FindById<BitmapTextNode>("win_text");
            TotalBetText = _sceneObject.FindById<BitmapTextNode>("total_bet_text");
            FreeSpinsText = _sceneObject.FindById<BitmapTextNode>("freespins_text");
            WinHolder = _sceneObject.FindById<ControlNode>("win_holder");
            FreeSpinHolder = _sceneObject.FindById<ControlNode>("freespin_holder");
            BorderIndicator = _sceneObject.FindById<ControlNode>("border_indicator");
            CollectiblesHolder = _sceneObject.FindById<ControlNode>("collectibles_holder");
            UpgradeBtnInfoTooltipHolder = _sceneObject.FindById<ControlNode>("upgrade_btn_info_tooltip_holder");
            SpinButton = _sceneObject.FindById<ButtonNode>("spin_button");
            StopButton = _sceneObject.FindById<ButtonNode>("stop_button");
            IncreaseButton = _sceneObject.FindById<ButtonNode>("increase_button");
            DecreaseButton = _sceneObject.FindById<ButtonNode>("decrease_button");
            MaxLinesButton = _sceneObject.FindById<ButtonNode>("max_lines_button");
            PaytableButton = _sceneObject.FindById<ButtonNode>("paytable_button");
            UpgradeButton = _sceneObject.FindById<ButtonNode>("upgrade_button");
            // InfoText is not part of ISlotFooter, so only code that holds a FooterUiControl
            // itself can reach it.
            InfoText = _sceneObject.FindById<BitmapTextNode>("info_text");
            // The base's initialization runs last, so anything it does already sees every property
            // set.
            base.InitializeComponents();
        }
    }
}
