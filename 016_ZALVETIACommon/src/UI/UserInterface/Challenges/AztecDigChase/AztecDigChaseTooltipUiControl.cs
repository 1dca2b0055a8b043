/*
 * Fills the dig-chase info tooltip by pairing one text line per challenge type with the base
 * class's TooltipTextMap and formatting scores as dig counts. InitializeComponents finds the four
 * text nodes, and OnInitialize registers them by ChallengeType after base initialization. Showing
 * is awaitable through the tooltipAnimStates machine, while Hide only sends the matching event.
 */
using Evtero.Fsm;
using ZALVETIA.Common.UI.UserInterface.Challenges.AztecDigChase;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.API.Model.Challenges;
using Slots.Common.Scene.Resources;
using Slots.Common.Utils;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.AztecDigChase
{
    [SceneResource("AztecDig/AztecDigPopup/infoTooltip.object")]
    public class AztecDigChaseTooltipUiControl : ChallengeChaseTooltipUiControlBase
    {

        #region GeneratedUiSections

        #region GeneratedUiSections_Declarations
        protected ControlNode _tooltipLineStates;
        protected ControlNode _tooltipAnimStates;
        protected ControlNode _tooltipLineStatesContainer;
        protected BitmapTextNode _dailyMissionsCompleteTxt0;
        protected BitmapTextNode _explorerMissionsCompleteTxt0;
        protected BitmapTextNode _powerMissionsCompleteTxt0;
        protected BitmapTextNode _masterMissionsCompleteTxt0;
        #endregion //GeneratedUiSections_Declarations

        public AztecDigChaseTooltipUiControl(AbstractNode root)
                    : base(root)
        {
        }

        #region GeneratedStateMachine
        #region GeneratedStateMachine_Methods
        public void TooltipAnimStates_HideInfo() => _tooltipAnimStates.StateMachine.SendEvent("hideInfo");
        public void TooltipAnimStates_ShowInfo() => _tooltipAnimStates.StateMachine.SendEvent("showInfo");
        #endregion //GeneratedStateMachine_Methods

        public static class States
        {
            public const string HideInfo = "hideInfo";
            public const string ShowInfo = "showInfo";
        }
        #endregion //GeneratedStateMachine

        /// <summary>
        /// Each ChallengeType is paired with the node whose scene id carries the same type name.
        /// Swapping a pair would show one type's text on another type's line.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            TooltipTextMap.Add(ChallengeType.Daily, _dailyMissionsCompleteTxt0);
            TooltipTextMap.Add(ChallengeType.Power, _powerMissionsCompleteTxt0);
            TooltipTextMap.Add(ChallengeType.Explorer, _explorerMissionsCompleteTxt0);
            TooltipTextMap.Add(ChallengeType.Master, _masterMissionsCompleteTxt0);
        }

        /// <summary>
        /// Returns the posting task without a cancellation token, so awaiting it lasts until the
        /// "showInfo" event completes.
        /// </summary>
        protected override Task ShowInfoInternalAsync()
        {
            return _tooltipAnimStates.PostStateMachineEventAsync("showInfo");
        }
        /// <summary>
        /// The suffix is plural only for scores strictly above 1, so 0 and 1 read "DIG" and 2 reads
        /// "DIGS". The number part comes from ToShortenedString with the given arguments.
        /// </summary>
        protected override string FormatScore(double score)
        {
            return score.ToShortenedString(4, 1, "#,0") + " DIG" + (score > 1 ? "S" : "");
        }

        /// <summary>
        /// Fire-and-forget, unlike the awaitable show path, so callers cannot wait for the hide
        /// animation.
        /// </summary>
        public override void Hide()
        {
            TooltipAnimStates_HideInfo();
        }

        /// <summary>
        /// The four text nodes are looked up under the container, itself under tooltipAnimStates
        /// and tooltipLineStates, so the parent lookups must come first.
        /// </summary>
        protected override void InitializeComponents()
        {
            _tooltipLineStates = _sceneObject.FindById<ControlNode>("tooltipLineStates");
            _tooltipAnimStates = _tooltipLineStates.FindById<ControlNode>("tooltipAnimStates");
            _tooltipLineStatesContainer = _tooltipAnimStates.FindById<ControlNode>("tooltipLineStatesContainer");
            _dailyMissionsCompleteTxt0 = _tooltipLineStatesContainer.FindById<BitmapTextNode>("dailyMissionsCompleteTxt0");
            _explorerMissionsCompleteTxt0 = _tooltipLineStatesContainer.FindById<BitmapTextNode>("explorerMissionsCompleteTxt0");
            _powerMissionsCompleteTxt0 = _tooltipLineStatesContainer.FindById<BitmapTextNode>("powerMissionsCompleteTxt0");
            _masterMissionsCompleteTxt0 = _tooltipLineStatesContainer.FindById<BitmapTextNode>("masterMissionsCompleteTxt0");
            base.InitializeComponents();
        }
        #endregion //GeneratedUiSections

    }
}
