/*
 * Drives the lobby XP bar info tooltip. InitializeComponents finds the infoTooltipStates node and
 * four text nodes inside it. SetTooltipDescription fills those texts with XP, level, level-up
 * bonus and free coins. Show and Hide send "show" or "hide" to the tooltip node's state machine.
 */
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.LobbyCustomization.TopPanel
{
    /// <summary>
    /// The UI Control Used to drive Xp Bar comps on lobby top Xp Bar V2: Prototype
    /// </summary>
    [SceneResource("LobbyCustomization/Top/xpBarInfoTooltip.object")]
    public class XpBarV2InfoTooltipUiControl : UiControl
    {
        /// <summary>
        /// Event names matching the literals sent by the InfoTooltipStates methods. Changing one
        /// requires changing the other.
        /// </summary>
        public static class States
        {
            public const string Empty = "empty";
            public const string Show = "show";
            public const string Hide = "hide";
        }
        
        protected ControlNode _infoTooltipStates;
        protected BitmapTextNode _levelUpTxt;
        protected BitmapTextNode _freeCoinsTxt;
        protected BitmapTextNode _xpTxt;
        protected BitmapTextNode _levelTxt;

        /// <summary>
        /// Constructor is used to create from scene objects of /Lobby world.
        /// So node it can be controlled by XpBarV2UiController.
        /// </summary>
        public XpBarV2InfoTooltipUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        public void Show()
        {
            InfoTooltipStates_Show();
        }

        public void Hide()
        {
            InfoTooltipStates_Hide();
        }

        /// <summary>
        /// Negative or zero remaining points are shown as 0, so -15 displays 0 and 1200 passes
        /// through unchanged. The other three values are written as given, with no clamping.
        /// </summary>
        public void SetTooltipDescription(double pointsToNextLevel, int level, long levelUpBonus, double freeCoins)
        {
            double xpToNextLevelCount = pointsToNextLevel > 0 ? pointsToNextLevel : 0;
            
            _xpTxt.ChangeText(xpToNextLevelCount.ToCommaSeparatedString());
            _levelTxt.ChangeText(level.ToCommaSeparatedString()); 
            _levelUpTxt.ChangeText(levelUpBonus.ToCommaSeparatedString());
            _freeCoinsTxt.ChangeText(freeCoins.ToCommaSeparatedString());
        }

        #region Component Methods
        /// <summary>
        /// Each of these methods sends one fixed event name to _infoTooltipStates, which stays null
        /// until InitializeComponents runs.
        /// </summary>
        public void InfoTooltipStates_Empty()
        {
            _infoTooltipStates.StateMachine.SendEvent("empty");
        }

        public void InfoTooltipStates_Show()
        {
            _infoTooltipStates.StateMachine.SendEvent("show");
        }

        public void InfoTooltipStates_Hide()
        {
            _infoTooltipStates.StateMachine.SendEvent("hide");
        }

        #endregion

        protected override void InitializeComponents()
        {
            // The container must be found first, because each text node is searched for inside it
            // rather than in the whole scene object.
            _infoTooltipStates = _sceneObject.FindById<ControlNode>("infoTooltipStates");
            _levelUpTxt = _infoTooltipStates.FindById<BitmapTextNode>("levelUpTxt");
            _freeCoinsTxt = _infoTooltipStates.FindById<BitmapTextNode>("freeCoinsTxt");
            _xpTxt = _infoTooltipStates.FindById<BitmapTextNode>("xpTxt");
            _levelTxt = _infoTooltipStates.FindById<BitmapTextNode>("levelTxt");

            base.InitializeComponents();
        }
    }
}
