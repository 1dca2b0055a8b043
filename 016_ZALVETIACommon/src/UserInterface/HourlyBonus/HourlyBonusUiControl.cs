/*
 * Wraps the hourly bonus panel scene. InitializeComponents resolves named nodes under
 * hourlyBonusContent: the collect button and its children, the coins animation, the auto-collect
 * button, and several holder nodes. The rest of the class either posts fixed event names to those
 * nodes' state machines or exposes holders so other code can place content in them. The two
 * progress bars are written together, and two bool-driven methods choose between paired events.
 */
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System;
using System.Threading.Tasks;
	
namespace ZALVETIA.Common.UserInterface.HourlyBonus
{
	/// <summary>
	/// Ties this control to the bottom-panel scene object under the REGULAR aspect.
	/// </summary>
	[SceneResource(@"UserCenter/BottomPanel/hourlyBonus.object", SceneAspect.REGULAR)]
	public class HourlyBonusUiControl : UiControl
	{
		protected ControlNode _hourlyBonusContent;

		protected ControlNode _coinsAnimation;

		protected ControlNode _avatarPocketFront;

		/// <summary>
		/// Parent of the title, the message text and both skin state nodes, and through
		/// ProgressSkinStates of both progress bars.
		/// </summary>
		protected ButtonNode _collectButton;

		protected ControlNode _autocollectingButtonStates;

		protected ControlNode _boostCollectHolder;

		protected ControlNode _autoCollectUIHolder;

		protected ControlNode _boostModeHolder;

		protected ControlNode _autoCollectTooltipHolder;

		protected ControlNode _coinAnimationHolder;

		protected ControlNode _collectProgressSkin;

		protected BitmapTextNode _messageText;

		protected ControlNode _progressSkinStates;

		protected ControlNode _title;

		protected ButtonNode _autocollectingButton;

		/// <summary>
		/// In this class the green and orange bars are only written together, by
		/// SetLobbyBonusProgress.
		/// </summary>
		protected ProgressBarNode _progressBarGreen;

		protected ProgressBarNode _progressBarOrange;

		protected BitmapTextNode _autocollectingButtonMessageText;

		public ButtonNode CollectHourlyBonusButton { get { return _collectButton; } }

		public BitmapTextNode HourlyBonusCoinsAmount { get { return _messageText; } }

		/// <summary>
		/// These holders are exposed so other code can place content in them; this class sends them
		/// no events.
		/// </summary>
		public ControlNode CoinAnimationHolder { get { return _coinAnimationHolder; } }
		public ControlNode BoostIndicatorHolder { get { return _boostModeHolder; } }

		public ControlNode BoostHourlyBonusAnimationHolder { get { return _boostCollectHolder; } }

		public ControlNode AutoCollectIndicatorHolder { get { return _autoCollectUIHolder; } }

		public ControlNode AutoCollectTooltipHolder { get { return _autoCollectTooltipHolder; } }

		public HourlyBonusUiControl(AbstractNode root) : base(root) { }

		/// <summary>
		/// Clamps value to the green bar's Min and Max and writes the result to both bars through a
		/// chained assignment; the orange bar's own range is not consulted. With a green range of 0
		/// to 1, an input of 1.3 stores 1 in both bars and -0.2 stores 0.
		/// </summary>
		public void SetLobbyBonusProgress(float value)
		{
			_progressBarGreen.Numeric.Value = _progressBarOrange.Numeric.Value = MathHelper.Clamp(value, _progressBarGreen.Numeric.Min, _progressBarGreen.Numeric.Max);
		}

		/// <summary>
		/// Posts the same coin_appearance event as CoinsAnimation_CoinAppearance, but returns the
		/// Task from PostStateMachineEventAsync so callers can await it.
		/// </summary>
		public Task AnimateCoinAppearanceAsync()
		{
			return _coinsAnimation.PostStateMachineEventAsync("coin_appearance");
		}

		/// <summary>
		/// A conditional between two method groups has no type of its own, so one branch is wrapped
		/// in new Action to give the expression type Action. The result is then invoked at once:
		/// true sends AutoCollect to the title, false sends collect.
		/// </summary>
		public void SetCollectState(bool autoCollect)
		{
			( autoCollect ? new Action(this.Title_AutoCollect) : this.Title_Collect )();
		}

		/// <summary>
		/// Same pattern: true sends hyperPower to ProgressSkinStates and false sends regular; the
		/// bar values are left unchanged.
		/// </summary>
		public void UpdateProgressBarState(bool isHyperPowerState)
		{
			( isHyperPowerState ? this.ProgressSkinStates_HyperPower : new Action(this.ProgressSkinStates_Regular) )();
		}

		public void CoinsAnimation_HideCoinWheelGlow()
		{
			(_coinsAnimation.StateMachine).SendEvent("hide_coin_wheel_glow");
		}

		public void CoinsAnimation_CoinAppearance()
		{
			(_coinsAnimation.StateMachine).SendEvent("coin_appearance");
		}

		/// <summary>
		/// Names such as dafault and pras are sent exactly as spelled, and must match the matching
		/// States constants character for character.
		/// </summary>
		public void AvatarPocketFront_Dafault()
		{
			(_avatarPocketFront.StateMachine).SendEvent("dafault");
		}

		public void AvatarPocketFront_Pras()
		{
			(_avatarPocketFront.StateMachine).SendEvent("pras");
		}

		public void CollectButton_NoSoundHover()
		{
			(_collectButton.StateMachine).SendEvent("noSoundHover");
		}

		public void CollectButton_YesSoundHover()
		{
			(_collectButton.StateMachine).SendEvent("yesSoundHover");
		}

		public void CollectButton_Loading()
		{
			(_collectButton.StateMachine).SendEvent("loading");
		}

		public void CollectButton_ShowBonusTimer()
		{
			(_collectButton.StateMachine).SendEvent("show_bonus_timer");
		}

		public void CollectButton_BonusTimerGoToButton()
		{
			(_collectButton.StateMachine).SendEvent("bonus_timer_go_to_button");
		}

		public void CollectButton_Up()
		{
			(_collectButton.StateMachine).SendEvent("up");
		}

		public void CollectButton_ShowButtonAnim()
		{
			(_collectButton.StateMachine).SendEvent("show_button_anim");
		}

		public void CollectButton_HideButtonAnim()
		{
			(_collectButton.StateMachine).SendEvent("hide_button_anim");
		}

		public void CollectButton_HideButton()
		{
			(_collectButton.StateMachine).SendEvent("hide_button");
		}

		/// <summary>
		/// The same name regular is also sent by ProgressSkinStates_Regular, but to a separate
		/// state machine.
		/// </summary>
		public void CollectProgressSkin_Regular()
		{
			(_collectProgressSkin.StateMachine).SendEvent("regular");
		}

		public void CollectProgressSkin_Vip()
		{
			(_collectProgressSkin.StateMachine).SendEvent("vip");
		}

		public void ProgressSkinStates_Regular()
		{
			(_progressSkinStates.StateMachine).SendEvent("regular");
		}

		public void ProgressSkinStates_HyperPower()
		{
			(_progressSkinStates.StateMachine).SendEvent("hyperPower");
		}

		public void Title_Collect()
		{
			(_title.StateMachine).SendEvent("collect");
		}

		public void Title_PlaySuperBonus()
		{
			(_title.StateMachine).SendEvent("play_super_bonus");
		}

		public void Title_AutoCollect()
		{
			(_title.StateMachine).SendEvent("AutoCollect");
		}

		public void AutocollectingButtonStates_HideBtn()
		{
			(_autocollectingButtonStates.StateMachine).SendEvent("hideBtn");
		}

		public void AutocollectingButtonStates_ShowBtn()
		{
			(_autocollectingButtonStates.StateMachine).SendEvent("showBtn");
		}

		public void AutocollectingButton_Up()
		{
			(_autocollectingButton.StateMachine).SendEvent("up");
		}

		protected override void InitializeComponents()
		{
			// Every lookup below descends from a node found earlier in this method, so the order
			// must stay parent before child.
			_hourlyBonusContent = _sceneObject.FindById<ControlNode>("hourlyBonusContent");
			_coinsAnimation = _hourlyBonusContent.FindById<ControlNode>("CoinsAnimation");
			_avatarPocketFront = _hourlyBonusContent.FindById<ControlNode>("AvatarPocketFront");
			_collectButton = _hourlyBonusContent.FindById<ButtonNode>("collectButton");
			_autocollectingButtonStates = _hourlyBonusContent.FindById<ControlNode>("autocollectingButtonStates");
			_boostCollectHolder = _hourlyBonusContent.FindById<ControlNode>("BoostCollectHolder");
			_autoCollectUIHolder = _hourlyBonusContent.FindById<ControlNode>("autoCollectUIHolder");
			_boostModeHolder = _hourlyBonusContent.FindById<ControlNode>("BoostModeHolder");
			_autoCollectTooltipHolder = _hourlyBonusContent.FindById<ControlNode>("autoCollectTooltipHolder");
			// coinAnimationHolder is searched under CoinsAnimation, not under hourlyBonusContent.
			_coinAnimationHolder = _coinsAnimation.FindById<ControlNode>("coinAnimationHolder");
			_collectProgressSkin = _collectButton.FindById<ControlNode>("CollectProgressSkin");
			_messageText = _collectButton.FindById<BitmapTextNode>("MessageText");
			_progressSkinStates = _collectButton.FindById<ControlNode>("ProgressSkinStates");
			_title = _collectButton.FindById<ControlNode>("Title");
			_autocollectingButton = _autocollectingButtonStates.FindById<ButtonNode>("autocollectingButton");
			// Both bars sit under ProgressSkinStates, which was itself found under the collect
			// button.
			_progressBarGreen = _progressSkinStates.FindById<ProgressBarNode>("progressBarGreen");
			_progressBarOrange = _progressSkinStates.FindById<ProgressBarNode>("progressBarOrange");
			// Reuses the id MessageText, but searches from the auto-collect button rather than the
			// collect button that _messageText came from.
			_autocollectingButtonMessageText = _autocollectingButton.FindById<BitmapTextNode>("MessageText");
			// The base step runs only after every field above is assigned.
			base.InitializeComponents();
		}

		/// <summary>
		/// The methods above send literals rather than these constants, so a renamed event must be
		/// changed in both places.
		/// </summary>
		public static class States
		{
			public const string HideCoinWheelGlow = "hide_coin_wheel_glow";
			public const string CoinAppearance = "coin_appearance";
			public const string Dafault = "dafault";
			public const string Pras = "pras";
			public const string NoSoundHover = "noSoundHover";
			public const string YesSoundHover = "yesSoundHover";
			public const string Loading = "loading";
			public const string ShowBonusTimer = "show_bonus_timer";
			public const string BonusTimerGoToButton = "bonus_timer_go_to_button";
			public const string Up = "up";
			public const string ShowButtonAnim = "show_button_anim";
			public const string HideButtonAnim = "hide_button_anim";
			public const string HideButton = "hide_button";
			public const string Regular = "regular";
			public const string Vip = "vip";
			public const string HyperPower = "hyperPower";
			public const string Collect = "collect";
			public const string PlaySuperBonus = "play_super_bonus";
			public const string AutoCollect = "AutoCollect";
			public const string HideBtn = "hideBtn";
			public const string ShowBtn = "showBtn";
		}
	}
}
