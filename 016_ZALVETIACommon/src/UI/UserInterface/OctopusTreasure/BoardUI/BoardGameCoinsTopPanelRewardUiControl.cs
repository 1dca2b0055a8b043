/*
 * Shows a coin reward amount as text in a board top panel. InitializeComponents finds the
 * BitmapTextNode with id boardRewardAmount in the scene object, and both setters write the given
 * string to its renderer.
 */
namespace ZALVETIA.Common.UI.UserInterface.OctopusTreasure.BoardUI
{
    using Evtero.Scene.V3;
    using Evtero.Scene.V3.Layout;
    using Slots.Common.Screen;
    using Slots.Common.Scene.Resources;
    using Evtero.Renderers;
    
    [NotUniquePerMoment(2)]
    [DynamicSceneResource("{SetInStone}/BoardCommon/coins.object", default(SceneAspect))]
    public class BoardGameCoinsTopPanelRewardUiControl : TextLayoutElementUiControl 
    {
        public BoardGameCoinsTopPanelRewardUiControl(TextLayoutElementNode node)
            : base(node)
        {        
        }

        protected BitmapTextNode _boardRewardAmount;

        /// <summary>
        /// The string is shown exactly as passed, with no formatting here. If this runs before
        /// InitializeComponents assigns the field, the field is null and the call throws.
        /// </summary>
        public void SetCoinsAmount(string coinsAmountTxt)
        {
            _boardRewardAmount.TextLineRenderer.Text = coinsAmountTxt;
        }

        /// <summary>
        /// The welcome and complete popups' coins, as their factory sets them.
        /// </summary>
        public void SetCoinsRewardText(string formattedCoinsReward) => SetCoinsAmount(formattedCoinsReward);

        protected override void InitializeComponents()
        {
            // The node is looked up before base.InitializeComponents is called.
            _boardRewardAmount = _sceneObject.FindById<BitmapTextNode>("boardRewardAmount");
            base.InitializeComponents();
        }
    }
}
