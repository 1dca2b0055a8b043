/*
 * Summary popup at the end of a chase challenge, loaded from the scene resource named in its
 * attribute. InitializeComponents finds the child nodes by id in the loaded scene before calling
 * the base, and OnInitialize makes the x button close the popup. InitializeData chooses the text
 * state: congratulations when the completed missions reach the required count, otherwise challenge
 * ended. The other public methods send state events to the text container and buttons.
 */
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.Challenges;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UserInterface.Challenges.PinkPantherChase
{
	[DynamicSceneResource("{PinkPantherChase}/PinkPantherChaseCongratulationPopUp/congratulationsPopup.object")]
	public class PinkPantherChaseCongratulationPopup : PopupV3<bool>, IChallengeChaseSummaryPopup
	{
		public static class States
		{
			/// <summary>
			/// Event names sent to the nodes' state machines; they must match the state names
			/// defined in the scene file.
			/// </summary>
			public const string Congratulations = "congratulations";
			public const string ChallengeEnded = "challengeEnded";
			public const string Up = "up";
		}

		protected ContainerNode _popup;
		
		protected ControlNode _textStatesContainer;
		
		protected ButtonNode _closeBtn;
		
		protected ButtonNode _x_btn;

		protected ContainerNode _popup_bounds;

		protected SpriteNode _reward_placeholder;

		public PinkPantherChaseCongratulationPopup(ContainerNode root) : base(root)
		{
		}
		
		protected override void OnInitialize()
		{
			base.OnInitialize();
			this._x_btn.Clicked += this.Close;
		}

		public void InitializeData(ChallengeSummary summary)
		{
			// Example: 5 of 5 missions shows congratulations, and 4 of 5 shows challenge ended.
			if (summary.CompletedMissions >= summary.MissionsToComplete)
			{
				TextStatesContainer_Congratulations();
			}
			else
			{
				TextStatesContainer_ChallengeEnded();
			}
		}

		public void TextStatesContainer_Congratulations()
		{
			this._textStatesContainer.StateMachine.SendEvent(States.Congratulations);
		}
		public void TextStatesContainer_ChallengeEnded()
		{
			this._textStatesContainer.StateMachine.SendEvent(States.ChallengeEnded);
		}
		public void CloseBtn_Up()
		{
			this._closeBtn.StateMachine.SendEvent(States.Up);
		}
		public void XBtn_Up()
		{
			this._x_btn.StateMachine.SendEvent(States.Up);
		}

		protected override void InitializeComponents()
		{
			this._popup = this._sceneObject.FindById<ContainerNode>("popup");
			this._textStatesContainer = this._popup.FindById<ControlNode>("textStatesContainer");
			this._closeBtn = this._popup.FindById<ButtonNode>("CloseBtn");
			this._x_btn = this._popup.FindById<ButtonNode>("x_btn");
			this._popup_bounds = this._popup.FindById<ContainerNode>("popup_bounds");
			// The reward placeholder is looked up inside the text states container, not directly
			// under the popup.
			this._reward_placeholder = this._textStatesContainer.FindById<SpriteNode>("reward_placeholder");
			base.InitializeComponents();
		}
	}
}
