/*
 * The autumn chase popup's info tooltip. InitializeComponents finds four text nodes under the
 * tooltip's animation states, and OnInitialize, after the base's own setup, adds them to
 * TooltipTextMap keyed by their challenge type. Showing posts the show-info event and hands back
 * its task; hiding sends hide-info and returns at once.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.API.Model.Challenges;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase
{
    /// <summary>
    /// The autumn chase popup's info tooltip: one score line a challenge type, as the other
    /// chases' tooltips.
    /// </summary>
    [SceneResource("AutumnChase/AutumnChasePopup/infoTooltip.object")]
    public class AutumnChaseTooltipUiControl : ChallengeChaseTooltipUiControlBase
    {
        protected ControlNode _tooltipAnimStates;
        protected BitmapTextNode _dailyMissionsCompleteTxt0;
        protected BitmapTextNode _explorerMissionsCompleteTxt0;
        protected BitmapTextNode _powerMissionsCompleteTxt0;
        protected BitmapTextNode _masterMissionsCompleteTxt0;

        public AutumnChaseTooltipUiControl(AbstractNode root) : base(root)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Each node is keyed by its challenge type, so the order of these four adds does not
            // tie a node to a line.
            TooltipTextMap.Add(ChallengeType.Daily, _dailyMissionsCompleteTxt0);
            TooltipTextMap.Add(ChallengeType.Power, _powerMissionsCompleteTxt0);
            TooltipTextMap.Add(ChallengeType.Explorer, _explorerMissionsCompleteTxt0);
            TooltipTextMap.Add(ChallengeType.Master, _masterMissionsCompleteTxt0);
        }

        /// <summary>
        /// The posting's task is returned, so a caller can await the tooltip's show state.
        /// </summary>
        protected override Task ShowInfoInternalAsync()
        {
            return _tooltipAnimStates.PostStateMachineEventAsync(States.ShowInfo);
        }

        /// <summary>
        /// Sent without waiting: Hide returns before the hide state plays.
        /// </summary>
        public override void Hide()
        {
            _tooltipAnimStates.StateMachine.SendEvent(States.HideInfo);
        }

        protected override void InitializeComponents()
        {
            _tooltipAnimStates = _sceneObject.FindById<ControlNode>("tooltipAnimStates");
            // All four text nodes are searched under _tooltipAnimStates, so it has to be found
            // first.
            _dailyMissionsCompleteTxt0 = _tooltipAnimStates.FindById<BitmapTextNode>("dailyMissionsCompleteTxt0");
            _explorerMissionsCompleteTxt0 = _tooltipAnimStates.FindById<BitmapTextNode>("explorerMissionsCompleteTxt0");
            _powerMissionsCompleteTxt0 = _tooltipAnimStates.FindById<BitmapTextNode>("powerMissionsCompleteTxt0");
            _masterMissionsCompleteTxt0 = _tooltipAnimStates.FindById<BitmapTextNode>("masterMissionsCompleteTxt0");
            base.InitializeComponents();
        }

        /// <summary>
        /// Event names of the tooltip's animation state machine; each must match an event in the
        /// tooltip's scene.
        /// </summary>
        public static class States
        {
            public const string HideInfo = "hideInfo";
            public const string ShowInfo = "showInfo";
        }
    }
}
