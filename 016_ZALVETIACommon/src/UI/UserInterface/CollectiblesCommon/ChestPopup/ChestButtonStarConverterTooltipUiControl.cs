/*
 * Draws the star converter tooltip. It resolves a chain of three nested nodes, writes a star count
 * into the price text, and shows or hides itself by sending events to the convertTooltipStates
 * machine.
 */
namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.ChestPopup
{
    using JetBrains.Annotations;
    using Evtero.Fsm;
    using Evtero.Scene.V3;
    using Slots.Common.Scene.Resources;
    using Slots.Common.Screen;

    [DynamicSceneResource("{FourKingdoms}/PotPopup/convertTooltip.object")]
    public class ChestButtonStarConverterTooltipUiControl : UiControl
    {
        [NotNull] protected ControlNode _tooltipStarConvertor;
        [NotNull] protected ControlNode _convertTooltipStates;
        [NotNull] protected BitmapTextNode _firstConversionPrice;

        public ChestButtonStarConverterTooltipUiControl([NotNull] AbstractNode rootNode) : base(rootNode) { }

        /// <summary>
        /// Write-only. The int is turned into text with ToString, so 15 shows as "15".
        /// </summary>
        public int StarsAmount { set => _firstConversionPrice.TextRenderer.Text = value.ToString(); }

        public void ConvertTooltipStates_Show() { _convertTooltipStates.StateMachine.SendEvent(States.Show); }

        public void ConvertTooltipStates_Hide() { _convertTooltipStates.StateMachine.SendEvent(States.Hide); }

        #region Scene

        /// <summary>
        /// Each lookup searches inside the node found just before it, so the order
        /// tooltipStarConvertor, convertTooltipStates, firstConversionPrice must be kept.
        /// </summary>
        protected override void InitializeComponents()
        {
            _tooltipStarConvertor = _sceneObject.FindById<ControlNode>("tooltipStarConvertor");
            _convertTooltipStates = _tooltipStarConvertor.FindById<ControlNode>("convertTooltipStates");
            _firstConversionPrice = _convertTooltipStates.FindById<BitmapTextNode>("firstConversionPrice");

            base.InitializeComponents();
        }

        /// <summary>
        /// The show and hide event names must match the states of convertTooltipStates in the scene
        /// object.
        /// </summary>
        public static class States
        {
            public const string Show = "show";
            public const string Hide = "hide";
        }

        #endregion
    }
}
