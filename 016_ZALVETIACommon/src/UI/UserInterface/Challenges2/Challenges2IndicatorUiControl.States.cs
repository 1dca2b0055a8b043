/*
 * Holds the string names that the indicator control posts as events to its scene state machines
 * and compares against with IsInState. Each name is a constant in one nested static class, so the
 * control and its wrapper methods share a single spelling. Many names serve several nodes:
 * Default, for example, goes to the indicator, spins-left, bar, timer and swipe tooltip machines.
 * Only the string value matters at run time, so changing a value changes which scene state is
 * targeted even though every call site still compiles.
 */
namespace ZALVETIA.Common.UI.UserInterface.Challenges2
{
	public partial class Challenges2IndicatorUiControl
	{
		/// <summary>
		/// Nested inside the partial control class so that its members can refer to these names as
		/// States.X.
		/// </summary>
		public static class States
		{
			/// <summary>
			/// Shared by the indicator, spins-left, bar, timer and swipe-tooltip machines, and
			/// checked on the bar and tooltip machines to detect their resting state.
			/// </summary>
			public const string Default = "default";

			public const string Outro = "outro";

			public const string Intro = "intro";

			public const string HideIcon = "hideIcon";

			public const string ShowIcon = "showIcon";

			public const string IntroIcon = "introIcon";

			public const string OutroIcon = "outroIcon";

			/// <summary>
			/// ToasterOutro and HideToaster are the two states that the control treats as "toaster
			/// closed"; the intro variants below all count as open.
			/// </summary>
			public const string HideToaster = "hideToaster";

			public const string ToasterIntro = "toasterIntro";

			public const string ToasterStatic = "toasterStatic";

			public const string ToasterOutro = "toasterOutro";

			public const string ToasterIntroAuto = "toasterIntroAuto";

			public const string ToasterIntroClaim = "toasterIntroClaim";

			public const string ToasterIntroProb = "toasterIntroProb";

			public const string BgHide = "bgHide";

			public const string BgStatic = "bgStatic";

			public const string BgIntro = "bgIntro";

			public const string BgOutro = "bgOutro";

			public const string BgChange = "bgChange";

			public const string HideToasterBg = "hideToasterBg";

			public const string ShowDailyToaster = "showDailyToaster";

			public const string ShowChaseToaster = "showChaseToaster";

			public const string ShowMegaToaster = "showMegaToaster";

			public const string HideNavigation = "hideNavigation";

			public const string ShowNavigation = "showNavigation";

			public const string NavReg = "navReg";

			public const string NavRight = "navRight";

			public const string NavLeft = "navLeft";

			/// <summary>
			/// Sent to button nodes (navigation, see prizes, claim, daily quests, walkthrough, icon
			/// and swipe) rather than to a state container.
			/// </summary>
			public const string Up = "up";

			public const string QuestTypeHide = "questTypeHide";

			public const string QuestTypeStatic = "questTypeStatic";

			public const string QuestTypeIntro = "questTypeIntro";

			public const string QuestTypeOutro = "questTypeOutro";

			/// <summary>
			/// Posted to the quest-type animation machine on its own; no other member of this class
			/// sends it.
			/// </summary>
			public const string QuestTypeOutroToIntro = "questTypeOutroToIntro";

			public const string Icon = "icon";

			public const string IconMachine = "iconMachine";

			public const string TextHide = "textHide";

			public const string TextStatic = "textStatic";

			public const string TextIntro = "textIntro";

			public const string TextOutro = "textOutro";

			public const string MissionText = "missionText";

			public const string DoneMessage = "doneMessage";

			public const string MissionExpire = "missionExpire";

			public const string NewMission = "newMission";

			public const string TryAgainIntro = "tryAgainIntro";

			public const string TryAgainOutro = "tryAgainOutro";

			public const string BtnHide = "btnHide";

			public const string BtnStatic = "btnStatic";

			public const string BtnIntro = "btnIntro";

			public const string BtnOutro = "btnOutro";

			public const string BtnAnimSwapOutro = "btnAnimSwapOutro";

			public const string BtnAnimSwapIntro = "btnAnimSwapIntro";

			public const string HideToasterBtn = "hideToasterBtn";

			public const string ShowSeePrizesBtn = "showSeePrizesBtn";

			/// <summary>
			/// The control also reads this as a state: while the toaster buttons show it, the
			/// indicator cannot be swiped away.
			/// </summary>
			public const string ShowClaimBtn = "showClaimBtn";

			public const string ShowDqBtn = "showDqBtn";

			public const string ShowWtBtn = "showWtBtn";

			public const string AnimSpinIntro = "animSpinIntro";

			public const string AnimSpinOutro = "animSpinOutro";

			public const string Static = "static";

			public const string RibbonHide = "ribbonHide";

			public const string RibbonStatic = "ribbonStatic";

			public const string RibbonIntro = "ribbonIntro";

			public const string RibbonOutro = "ribbonOutro";

			public const string HideRibbonMc = "hideRibbonMc";

			public const string ShowRibbonMc = "showRibbonMc";

			public const string HideRibbon = "hideRibbon";

			public const string DailyRibbon = "dailyRibbon";

			public const string ChaseRibbon = "chaseRibbon";

			public const string BonusRibbon = "bonusRibbon";

			public const string EnableIcon = "enableIcon";

			public const string DisableIcon = "disableIcon";

			public const string Dq = "dq";

			public const string Pass = "pass";

			public const string IconHide = "iconHide";

			public const string IconStatic = "iconStatic";

			public const string IconIntro = "iconIntro";

			public const string IconOutro = "iconOutro";

			public const string HideFx = "hideFx";

			public const string ShowFx = "showFx";

			public const string ShowFxPass = "showFxPass";

			public const string HideShine = "hideShine";

			public const string ShowShine = "showShine";

			/// <summary>
			/// Posted to the bar machine by ChangeProgressBarsAsync, which also checks whether the
			/// bar is already in this state to decide whether to switch back.
			/// </summary>
			public const string Change = "change";

			/// <summary>
			/// Show, Hide and Color drive the expiration timer; ShowExpirationTimer picks one of
			/// them from the remaining time.
			/// </summary>
			public const string Show = "show";

			public const string Hide = "hide";

			public const string Color = "color";

			public const string BubbleHide = "bubbleHide";

			public const string BubbleIntro = "bubbleIntro";

			public const string BubbleStatic = "bubbleStatic";

			public const string BubbleOutro = "bubbleOutro";

			public const string HideBubble = "hideBubble";

			/// <summary>
			/// SetNotification selects Little for a positive count; Medium is sent only through its
			/// own wrapper.
			/// </summary>
			public const string Little = "little";

			public const string Medium = "medium";

			public const string EnableBtn = "enableBtn";

			public const string DisableBtn = "disableBtn";

			/// <summary>
			/// Sent to the swipe button's own state machine.
			/// </summary>
			public const string Dis = "dis";

			public const string SwipeAnim = "swipeAnim";
		}
	}
}
