using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using ZALVETIA.Common.Model.Challenges;

namespace ZALVETIA.Common.UserInterface.Challenges.July4
{
    /// <summary>
    /// One mission line of the July 4th popup (the popup puts one in each of its line holders, in
    /// the missions' order): the line's number, the mission's goal and coins, done or still open.
    /// </summary>
    [SceneResource("ChallengesJuly4/ChallengesJuly4Popup/line.object")]
    public class ChallengeJuly4LineUiControl : UiControl
    {
        public static class States
        {
            public const string InProgress = "inProgress";
            public const string Complete = "complete";
        }

        protected ControlNode _lineStates;
        protected BitmapTextNode _lineNumber;
        protected BitmapTextNode _missionValue;
        protected BitmapTextNode _reward;

        public ChallengeJuly4LineUiControl(AbstractNode root) : base(root)
        {
        }

        /// <summary>
        /// Shows the mission at the index'th place of the sorted missions (0 is the first line).
        /// </summary>
        public void Initialize(ChallengeMission mission, int index)
        {
            _lineNumber.TextRenderer.Text = (index + 1).ToString();
            _missionValue.TextRenderer.Text = ChallengeJuly4Popup.GetTextValue(mission.Value);
            _reward.TextRenderer.Text = ChallengesHelper.GetRewardText(ChallengeJuly4Popup.CoinsFormatStrategyFactory,
                mission.Coins, mission.LegacyPoint, true);
            _lineStates.StateMachine.SendEvent(mission.IsCompleted ? States.Complete : States.InProgress);
        }

        protected override void InitializeComponents()
        {
            _lineStates = _sceneObject.FindById<ControlNode>("lineStates");
            _lineNumber = _lineStates.FindById<BitmapTextNode>("lineNumber");
            _missionValue = _lineStates.FindById<BitmapTextNode>("missionValue");
            _reward = _lineStates.FindById<BitmapTextNode>("reward");
            base.InitializeComponents();
        }
    }
}
