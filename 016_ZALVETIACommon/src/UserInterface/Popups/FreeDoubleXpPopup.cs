/*
 * Runs a double-XP offer popup. OnInitialize labels the start button, makes it close the popup
 * with Unit.Nothing, and saves the scene's two line texts as format templates. PostInitialize then
 * formats those templates with the minutes, the extra experience and the target level, and sends
 * the status label a state event chosen from the optional status. PostInitialize must run after
 * OnInitialize, because before that the templates are null. Because the templates are saved only
 * once, calling PostInitialize again re-formats the original scene text, not the text that was
 * already formatted.
 */
using ZALVETIA.Common.UserInterface.Popups.TotalRewardSocial;
using Evtero;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Managers.TotalRewardSocial;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UserInterface.Popups
{
	[SceneResource("Popups/PopupsXp/DoubleXp5MinutesFree.object")]
	public class FreeDoubleXpPopup : PopupV3<Unit>
	{
        private string _line1FormatString;
        private string _line2FormatString;

        public static class States
		{
			public const string HideDralevo = "hide_dralevo";
			public const string RoyalDiamond = "royal_diamond";
			public const string Bronze = "bronze";
			public const string Platinum = "platinum";
			public const string Diamond = "diamond";
			public const string Silver = "silver";
			public const string Gold = "gold";
			public const string BlackDiamond = "black_diamond";
			public const string Up = "up";
		}

		protected ControlNode _doubleXp5MinutesFree;
		protected ControlNode _tRLabel;
		protected BitmapTextNode _line2;
		protected ButtonNode _startSpinningBtn;
		protected ControlNode _popup_bounds;
		protected BitmapTextNode _line1;
		protected BitmapTextNode _btnName;
		
		public FreeDoubleXpPopup(ContainerNode node)
			: base(node)
		{
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();

            _btnName.TextRenderer.Text = "START SPINNING";
            _startSpinningBtn.Clicked += () => Close(Unit.Nothing);
            // Captured before any formatting, so the placeholders survive later PostInitialize
            // calls.
            _line1FormatString = _line1.TextRenderer.Text;
            _line2FormatString = _line2.TextRenderer.Text;
        }

		public void PostInitialize(int minutes, double moreExperience, int toLevel, DralevoStatusType? statusType = null)
		{
            _line1.TextRenderer.Text = string.Format(_line1FormatString, minutes);
            _line2.TextRenderer.Text = string.Format(_line2FormatString, moreExperience.ToCommaSeparatedString(), toLevel);
            // A null status sends "hide_dralevo", the same string as States.HideDralevo. Otherwise
            // the converter turns the status value into the state name.
            _tRLabel.PostStateMachineEvent(!statusType.HasValue
                ? "hide_dralevo" 
                : DralevoStatusToStateConverter.ToStateString(statusType.Value));
        }

        public void TRLabel_HideDralevo()
		{
			_tRLabel.StateMachine.SendEvent(States.HideDralevo);
		}

		public void TRLabel_RoyalDiamond()
		{
			_tRLabel.StateMachine.SendEvent(States.RoyalDiamond);
		}

		public void TRLabel_Bronze()
		{
			_tRLabel.StateMachine.SendEvent(States.Bronze);
		}

		public void TRLabel_Platinum()
		{
			_tRLabel.StateMachine.SendEvent(States.Platinum);
		}

		public void TRLabel_Diamond()
		{
			_tRLabel.StateMachine.SendEvent(States.Diamond);
		}

		public void TRLabel_Silver()
		{
			_tRLabel.StateMachine.SendEvent(States.Silver);
		}

		public void TRLabel_Gold()
		{
			_tRLabel.StateMachine.SendEvent(States.Gold);
		}

		public void TRLabel_BlackDiamond()
		{
			_tRLabel.StateMachine.SendEvent(States.BlackDiamond);
		}

		public void StartSpinningBtn_Up()
		{
			_startSpinningBtn.StateMachine.SendEvent(States.Up);
		}

		/// <summary>
		/// line1 is looked up under TRLabel, not under the popup root like line2.
		/// </summary>
		protected override void InitializeComponents()
		{
			_doubleXp5MinutesFree = _sceneObject.FindById<ControlNode>("DoubleXp5MinutesFree");
			_tRLabel = _doubleXp5MinutesFree.FindById<ControlNode>("TRLabel");
			_line2 = _doubleXp5MinutesFree.FindById<BitmapTextNode>("line2");
			_startSpinningBtn = _doubleXp5MinutesFree.FindById<ButtonNode>("StartSpinningBtn");
			_popup_bounds = _doubleXp5MinutesFree.FindById<ControlNode>("popup_bounds");
			_line1 = _tRLabel.FindById<BitmapTextNode>("line1");
			_btnName = _startSpinningBtn.FindById<BitmapTextNode>("BtnName");
			base.InitializeComponents();
		}
	}
}
