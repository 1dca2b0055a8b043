/*
 * Drives one quest entry in a challenges list by turning quest data into text, child nodes and
 * state-machine events on the bound scene nodes. OnInitialize has to run first: it builds the
 * intro-position table and wires the five buttons. After that, setters such as SetStatusState,
 * SetProgress, SetDifficultyAndBenefitState and the image setters push each piece of quest data to
 * its node, and button presses come back out through the public events, with the claim event
 * carrying InstanceId. Most visual changes go through the one-line methods at the end, which send
 * fixed event strings synchronously. PlayCollectedAnimation and the two swap methods instead post
 * events and return Tasks that callers can await.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.Model.Challenges2;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using JetBrains.Annotations;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Models;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.StagesBase;
using ZALVETIA.Common.UserInterface;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UI.UserInterface.Challenges2
{
	[SceneResource("DailyQuests/QuestItem/questItem.object")]
	[NotUniquePerMoment(10)]
	[UsedImplicitly(ImplicitUseTargetFlags.WithInheritors)]
	public class Challenges2QuestItemUiControl : LayoutElementUiControl, IBackgroundSound
	{
		#region Nodes

		/// <summary>
		/// Bound scene nodes. Each ControlNode here owns a StateMachine that the generated methods
		/// below drive by event name; the other nodes receive text, child images or progress values
		/// directly.
		/// </summary>
		[AutoBind("questItemStates")] protected ControlNode _questItemStates;
		[AutoBind("backgroundStates", Required = true, Propagate = true)] protected ControlNode _backgroundStates;
		[AutoBind("spinsLeftMegaWin", Required = true, Propagate = true)] protected ControlNode _spinsLeftMegaWin;
		[AutoBind("questMissionStates", Required = true, Propagate = true)] protected ControlNode _questMissionStates;
		[AutoBind("progressBarStates", Required = true, Propagate = true)] protected ControlNode _progressBarStates;
		[AutoBind("questTitleStates", Required = true, Propagate = true)] protected ControlNode _questTitleStates;
		[AutoBind("dificultyLevelStates", Required = true, Propagate = true)] protected ControlNode _dificultyLevelStates;
		[AutoBind("counterStates", Required = true, Propagate = true)] protected ControlNode _counterStates;
		[AutoBind("questsButtonPositionStates", Required = true, Propagate = true)] protected ControlNode _questsButtonPositionStates;
		[AutoBind("moreRewardsStates", Required = true, Propagate = true)] protected ControlNode _moreRewardsStates;
		[AutoBind("learnMoreStates", Required = true, Propagate = true)] protected ControlNode _learnMoreStates;
		[AutoBind("maxedOutStates", Required = true, Propagate = true)] protected ControlNode _maxedOutStates;
		[AutoBind("benefitAnimStates", Required = true, Propagate = true)] protected ControlNode _benefitAnimStates;
		[AutoBind("lockIconStates", Required = true, Propagate = true)] protected ControlNode _lockIconStates;
		[AutoBind("lockedTextStates", Required = true, Propagate = true)] protected ControlNode _lockedTextStates;
		/// <summary>
		/// Exposed through TooltipOrigin as a ContainerNode, so a RenderStatesNode has to be usable
		/// wherever a ContainerNode is expected.
		/// </summary>
		[AutoBind("toolTipPlaceholder", Required = true)] protected RenderStatesNode _toolTipPlaceholder;
		[AutoBind("statesRibbon", Required = true, Propagate = true)] protected ControlNode _statesRibbon;
		[AutoBind("swapButtonStates", Required = true, Propagate = true)] protected ControlNode _swapButtonStates;
		[AutoBind("backgroundTypeStates", Required = true)] protected ControlNode _backgroundTypeStates;
		[AutoBind("spinsLeftStates", Required = true)] protected MaskTextureNode _spinsLeftStates;
		[AutoBind("iconStates", Required = true)] protected ControlNode _iconStates;
		[AutoBind("progressBarAnimStates", Required = true)] protected ControlNode _progressBarAnimStates;
		[AutoBind("progressBarQuantityStates", Required = true)] protected ControlNode _progressBarQuantityStates;
		[AutoBind("questTitleTxt")] protected MultilineBitmapTextNode _questTitleTxt;
		[AutoBind("specialCounterTxt")] protected BitmapTextNode _specialCounterTxt;
		[AutoBind("questsButtonStates", Required = true)] protected ControlNode _questsButtonStates;
		[AutoBind("moreRewardsBtn", Required = true)] protected ButtonNode _moreRewardsBtn;
		[AutoBind("LearnMoreBtn", Required = true)] protected ButtonNode _learnMoreBtn;
		[AutoBind("benefitStates", Required = true)] protected ControlNode _benefitStates;
		[AutoBind("lockIconSoundMode", Required = true)] protected ControlNode _lockIconSoundMode;
		[AutoBind("lockedTxt", Required = true)] protected BitmapTextNode _lockedTxt;
		[AutoBind("specialRibbonStates", Required = true)] protected ControlNode _specialRibbonStates;
		[AutoBind("swapToolTip", Required = true)] protected ControlNode _swapToolTip;
		[AutoBind("swapButton", Required = true)] protected ButtonNode _swapButton;
		/// <summary>
		/// Placeholders like this one receive a single child through SetSingleChild from the
		/// matching Set...Image or Set...Icon method.
		/// </summary>
		[AutoBind("backgroundPlaceholder", Required = true)] protected ContainerNode _backgroundPlaceholder;
		[AutoBind("textSpinsLeft", Required = true)] protected BitmapTextNode _textSpinsLeft;
		[AutoBind("questTypeIconPlaceholder", Required = true)] protected ContainerNode _questTypeIconPlaceholder;
		[AutoBind("machineIcon", Required = true)] protected ContainerNode _machineIcon;
		/// <summary>
		/// SetProgress writes its fill through Numeric.Value as a fraction: progress 45 becomes
		/// 0.45.
		/// </summary>
		[AutoBind("progressBar", Required = true)] protected ProgressBarNode _progressBar;
		[AutoBind("quantityStates", Required = true)] protected ControlNode _quantityStates;
		[AutoBind("questsPlayBtnStates", Required = true)] protected ControlNode _questsPlayBtnStates;
		[AutoBind("questsClaimBtn", Required = true)] protected ButtonNode _questsClaimBtn;
		[AutoBind("inactivCtaStates", Required = true)] protected ControlNode _inactivCtaStates;
		[AutoBind("rewardText", Required = true)] protected BitmapTextNode _rewardText;
		[AutoBind("learnMorePlaceholder", Required = true)] protected ColorCorrectionNode _learnMorePlaceholder;
		[AutoBind("boxBenefitHolder", Required = true)] protected ContainerNode _boxBenefitHolder;
		[AutoBind("ribonHolder", Required = true)] protected ContainerNode _ribonHolder;
		[AutoBind("targetTxt")] protected MultilineBitmapTextNode _targetTxt;
		[AutoBind("percentTxt")] protected BitmapTextNode _percentTxt;
		[AutoBind("quantityTxt")] protected BitmapTextNode _quantityTxt;
		[AutoBind("questsPlayBtn", Required = true)] protected ButtonNode _questsPlayBtn;
		[AutoBind("benefitPositionStates", Required = true)] protected ControlNode _benefitPositionStates;
		/// <summary>
		/// SetDifficultyAndBenefitState never touches this node; AttachBadges appends badge
		/// controls to it.
		/// </summary>
		[AutoBind("badgeHolder", Required = true)] protected LinearLayoutGroupNode _badgeHolder;
		[AutoBind("prizeLine", Required = true)] protected LinearLayoutGroupNode _prizeLine;

		/// <summary>
		/// Gives callers the prize line layout group so they can place reward elements into it.
		/// </summary>
		public LinearLayoutGroupNode RewardArea => _prizeLine;

		#endregion

		#region State Names

		// ReSharper disable InconsistentNaming
		public static class States
		{
			/// <summary>
			/// "hide" is also sent to the difficulty-level, counter, maxed-out and swap-button
			/// machines; one constant covers every machine that accepts that name.
			/// </summary>
			public const string Hide = "hide";
			public const string Intro1 = "intro1";
			public const string Intro2 = "intro2";
			public const string Intro3 = "intro3";
			public const string Intro4 = "intro4";
			public const string IntroDefault = "introDefault";
			public const string IntroProbab = "introProbab";
			public const string Static = "static";
			public const string OutroQuest = "outroQuest";
			public const string SwapIntro = "swapIntro";
			public const string SwapOutro = "swapOutro";

			public const string HideBg = "hideBg";
			public const string Active = "active";
			public const string Inactive = "inactive";
			public const string ActiveToInactiv = "activeToInactiv";
			public const string Locked = "locked";
			public const string LockedToActiv = "lockedToActiv";
			public const string InactivToActiv = "inactivToActiv";

			/// <summary>
			/// Background-type states. "special" is also accepted by the benefit machine through
			/// BenefitStates_Special.
			/// </summary>
			public const string Daily = "daily";
			public const string Special = "special";
			public const string MegaWin = "megaWin";

			/// <summary>
			/// "default", "intro" and "outro" are shared by the spins-left, more-rewards,
			/// learn-more and swap-tooltip machines.
			/// </summary>
			public const string Default = "default";
			public const string Intro = "intro";
			public const string Outro = "outro";
			public const string Static1 = "static1";

			public const string HideMission = "hideMission";
			public const string ActivMission = "activMission";
			public const string InactivMission = "inactivMission";
			public const string ActivToInactivMission = "activToInactivMission";
			public const string InactivToActivMission = "inactivToActivMission";
			public const string IntroMission = "introMission";
			public const string CollectedMission = "collectedMission";

			public const string Icon = "icon";
			public const string IconMachine = "iconMachine";

			public const string HideProgress = "hideProgress";
			public const string ActivProgress = "activProgress";
			public const string InactivProgress = "inactivProgress";
			public const string ActivToInactivProgress = "activToInactivProgress";
			public const string InactivToActivProgress = "inactivToActivProgress";
			public const string IntroProgress = "introProgress";

			public const string HideBar = "hideBar";
			public const string StaticBar = "staticBar";
			public const string IntroBar = "introBar";

			public const string HideQuantity = "hideQuantity";
			public const string StaticQuantity = "staticQuantity";
			public const string IntroQuantity = "introQuantity";
			public const string DoneQuantity = "doneQuantity";
			public const string Quantity = "quantity";
			public const string Percent = "percent";

			public const string HideDescription = "hideDescription";
			public const string ActivDescription = "activDescription";
			public const string InactivDescription = "inactivDescription";
			public const string ActivToInactivDescription = "activToInactivDescription";
			public const string InactivToActivDescription = "inactivToActivDescription";
			public const string IntroDescription = "introDescription";
			public const string CollectedDescription = "collectedDescription";

			/// <summary>
			/// "normal" is sent only to the difficulty-level machine, while the benefit machine
			/// uses "medium" from the Benefits group for the middle difficulty.
			/// </summary>
			public const string Easy = "easy";
			public const string Normal = "normal";
			public const string Hard = "hard";

			public const string Show = "show";

			public const string DownPosition = "downPosition";
			public const string UpPosition = "upPosition";

			public const string HideBtn = "hideBtn";
			public const string ActiveBtn = "activeBtn";
			public const string ClaimBtn = "claimBtn";
			public const string InactiveBtn = "inactiveBtn";
			public const string CollectedAnim = "collectedAnim";
			public const string CollectedBtn = "collectedBtn";

			public const string StaticPlayBtn = "staticPlayBtn";
			public const string IntroPlayBtn = "introPlayBtn";

			public const string Up = "up";

			public const string StaticGreyOut = "staticGreyOut";
			public const string OutroGreyOut = "outroGreyOut";

			/// <summary>
			/// "on" and "off" are reused by the lock-icon sound mode and special ribbon machines as
			/// well as more-rewards and learn-more.
			/// </summary>
			public const string Empty = "empty";
			public const string On = "on";
			public const string Off = "off";
			public const string OutroMoreRewards = "outroMoreRewards";

			public const string OutroLearnMore = "outroLearnMore";
			public const string Dis = "dis";

			public const string HideBenefit = "hideBenefit";
			public const string ActivBenefit = "activBenefit";
			public const string InactivBenefit = "inactivBenefit";
			public const string InactivToActivBenefit = "inactivToActivBenefit";
			public const string ActivToInactivBenefit = "activToInactivBenefit";
			public const string IntroBenefit = "introBenefit";

			public const string Benefits = "benefits";
			public const string Medium = "medium";

			public const string BoxBenefit = "boxBenefit";

			public const string CenterReward = "centerReward";
			public const string UpReward = "upReward";

			public const string HideLockedIcon = "hideLockedIcon";
			public const string ShowLockedIcon = "showLockedIcon";
			public const string OutroLockedIcon = "outroLockedIcon";

			public const string HideLockedTxt = "hideLockedTxt";
			public const string ShowLockedTxt = "showLockedTxt";
			public const string OutroLockedTxt = "outroLockedTxt";

			public const string Vis = "vis";
			public const string Invis = "invis";

			public const string VIP = "VIP";
			public const string PRAS = "PRAS";
		}
		// ReSharper restore InconsistentNaming

		#endregion

		#region Fields

		public string InstanceId { get; set; }
		/// <summary>
		/// Stays None until SetStatusState runs, and after that always holds the last status passed
		/// in, including values that fell through to the locked branch.
		/// </summary>
		public QuestStatusTypes Status { get; private set; } = QuestStatusTypes.None;
		/// <summary>
		/// Maps intro positions 1 to 4 to their intro animations. It is filled in OnInitialize, so
		/// SetQuestAnimState depends on initialization having already run.
		/// </summary>
		private IDictionary<int, Action> _questStateActions;

		#endregion

		#region Events

		/// <summary>
		/// Raised with a null-conditional invoke, so clicks with no subscriber do nothing.
		/// </summary>
		public event Action PlayButtonClickedEvent;
		public event Action SwapButtonClickedEvent;
		/// <summary>
		/// Carries InstanceId, which stays null until a caller sets it.
		/// </summary>
		public event Action<string> ClaimButtonClickedEvent;
		public event Action ShowMoreRewardsEvent;
		public event Action LearnMoreClickedEvent;

		#endregion

		#region Getters

		public ContainerNode TooltipOrigin => _toolTipPlaceholder;

		#endregion

		#region Constructor
		/// <summary>
		/// Hands the layout node to the base control; binding and wiring happen later in
		/// OnInitialize.
		/// </summary>
		public Challenges2QuestItemUiControl(BoundsLayoutElementNode node) : base(node) { }

		#endregion

		/// <summary>
		/// Runs the base initialization before touching any bound node, then builds the position
		/// table and subscribes to the buttons.
		/// </summary>
		protected override void OnInitialize()
		{
			base.OnInitialize();

			_questStateActions = new Dictionary<int, Action>
			{
				[1] = QuestItemStates_Intro1,
				[2] = QuestItemStates_Intro2,
				[3] = QuestItemStates_Intro3,
				[4] = QuestItemStates_Intro4
			};

			// Play, swap and claim go through named private handlers. More-rewards and learn-more
			// forward through inline lambdas straight to their events.
			_questsPlayBtn.Clicked += OnPlayClicked;
			_swapButton.Clicked += OnSwapClicked;
			_questsClaimBtn.Clicked += OnClaimClicked;
			_moreRewardsBtn.Clicked += () => ShowMoreRewardsEvent?.Invoke();
			_learnMoreBtn.Clicked += () => LearnMoreClickedEvent?.Invoke();
		}

		/// <summary>
		/// Picks the intro animation for a slot. Positions 1 to 4 play intro1 to intro4, and every
		/// other value plays introDefault: 3 gives intro3, while 0, 5 or -1 give introDefault.
		/// Positions with no entry never throw.
		/// </summary>
		public void SetQuestAnimState(int position)
		{
			var state = _questStateActions.ContainsKey(position) ? _questStateActions[position] : QuestItemStates_IntroDefault;
			state();
		}

		/// <summary>
		/// Returns only the height of the bounding rect of the quest-item state node, not of the
		/// whole layout element.
		/// </summary>
		public int GetQuestItemUiHeight() => _questItemStates.BoundingRect.Height;

		/// <summary>
		/// Jumps to the settled look by sending the static states to the item, bar and quantity
		/// machines, so no intro animation plays on those three.
		/// </summary>
		public void ShowImmediately()
		{
			QuestItemStates_Static();
			ProgressBarAnimStates_StaticBar();
			ProgressBarQuantityStates_StaticQuantity();
		}

		/// <summary>
		/// Plays the probability intro and switches the background type to megaWin in the same
		/// call.
		/// </summary>
		public void SetProbabilityState()
		{
			QuestItemStates_IntroProbab();
			BackgroundTypeStates_MegaWin();
		}

		/// <summary>
		/// With no spins the banner returns to default and the text is left unchanged. Otherwise
		/// the intro state is sent before spinsInfo is written.
		/// </summary>
		public void UpdateRemainingSpins(bool hasSpins, string spinsInfo)
		{
			if (!hasSpins)
			{
				SpinsLeftMegaWin_Default();
				return;
			}

			SpinsLeftMegaWin_Intro();
			_textSpinsLeft.TextRenderer.Text = spinsInfo;
		}

		private void OnPlayClicked()
		{
			PlayButtonClickedEvent?.Invoke();
		}

		private void OnSwapClicked()
		{
			SwapButtonClickedEvent?.Invoke();
		}

		private void OnClaimClicked()
		{
			ClaimButtonClickedEvent?.Invoke(InstanceId);
		}

		/// <summary>
		/// A null image returns at once and leaves the current background child in place.
		/// </summary>
		public void SetBackgroundImage(WebImageNode imgNode)
		{
			if (imgNode == null) return;
			_backgroundPlaceholder.SetSingleChild(imgNode);
		}

		/// <summary>
		/// The null check comes before the ribbon state change, so a null image leaves the
		/// special-ribbon machine in whatever state it had.
		/// </summary>
		public void SetRibbon(WebImageNode imgNode)
		{
			if (imgNode == null) return;
			SpecialRibbonStates_On();
			_ribonHolder.SetSingleChild(imgNode);
		}

		public void SetLearnMoreBtnImage(WebImageNode imgNode)
		{
			if (imgNode == null) return;
			_learnMorePlaceholder.SetSingleChild(imgNode);
		}

		public void SetTypeIcon(WebImageNode imgNode)
		{
			if (imgNode == null) return;
			_questTypeIconPlaceholder.SetSingleChild(imgNode);
		}

		/// <summary>
		/// The benefit machine switches to boxBenefit only when a real image arrives. Its prior
		/// difficulty or benefits state remains for a null image.
		/// </summary>
		public void SetPrizeIcon(WebImageNode imgNode)
		{
			if (imgNode == null) return;
			BenefitStates_BoxBenefit();
			_boxBenefitHolder.SetSingleChild(imgNode);
		}

		/// <summary>
		/// Takes any AbstractNode, not just a web image. It switches the icon machine to
		/// iconMachine before placing the node, and does neither for null.
		/// </summary>
		public void SetMachineIcon(AbstractNode node)
		{
			if (node == null) return;
			IconStates_IconMachine();
			_machineIcon.SetSingleChild(node);
		}

		/// <summary>
		/// ToUpper uses the current culture, and a null description throws before any text is set.
		/// </summary>
		public void SetTitle(string description)
		{
			_questTitleTxt.TextRenderer.Text = description.ToUpper();
		}

		/// <summary>
		/// Targets of 100 or less show "quantity / target" counts, formatted with at most 4 in the
		/// ToShortenedString call and a "#,0" pattern. Larger targets show the integer progress as
		/// a percentage instead: target 80 with quantity 20 shows counts, while target 5000 with
		/// progress 37 shows 37. The bar is set in both cases.
		/// </summary>
		public void SetProgress(double quantity, double target, int progress)
		{
			if (target <= 100)
			{
				var quantityFormatString = "#,0";

				var quantityString = quantity.ToShortenedString(4, quantityFormatString);
				var targetString = target.ToShortenedString(4, quantityFormatString);

				_quantityTxt.TextRenderer.Text = quantityString;
				_targetTxt.TextRenderer.Text = targetString;
				QuantityStates_Quantity();
			}
			else
			{
				_percentTxt.TextRenderer.Text = progress.ToString();
				QuantityStates_Percent();
			}

			// Integer progress is divided by a float literal, so 37 becomes 0.37 rather than
			// truncating to 0. Values outside 0 to 100 pass through unchanged.
			_progressBar.Numeric.Value = progress / 100f;
		}

		/// <summary>
		/// Easy, Medium and Hard are sent to the benefit machine. Any other difficulty sends hide
		/// to the separate difficulty-level machine and leaves the benefit machine untouched.
		/// </summary>
		public void SetDifficultyAndBenefitState(QuestDifficultyTypes difficulty, bool showRewards)
		{
			switch (difficulty)
			{
				case QuestDifficultyTypes.Easy:
					BenefitStates_Easy();
					break;
				case QuestDifficultyTypes.Medium:
					BenefitStates_Medium();
					break;
				case QuestDifficultyTypes.Hard:
					BenefitStates_Hard();
					break;
				default:
					DificultyLevelStates_Hide();
					break;
			}

			// Sent after the difficulty event, so with showRewards true the benefit machine ends
			// on benefits whatever the difficulty was.
			if (showRewards) BenefitStates_Benefits();
		}

		/// <summary>
		/// Sets background and button together per status. Open and Active share the active look.
		/// Claim keeps the active background with a claim button, and Collected shows an inactive
		/// background with the collected button.
		/// </summary>
		public void SetStatusState(QuestStatusTypes status, bool showPreview)
		{
			switch (status)
			{
				case QuestStatusTypes.Open:
				case QuestStatusTypes.Active:
					BackgroundStates_Active();
					QuestsButtonStates_ActiveBtn();
					break;
				case QuestStatusTypes.Claim:
					BackgroundStates_Active();
					QuestsButtonStates_ClaimBtn();
					break;
				case QuestStatusTypes.Collected:
					BackgroundStates_Inactive();
					QuestsButtonStates_CollectedBtn();
					break;
				// Closed shows the inactive preview only when showPreview is true. Closed without
				// preview, None and any other value fall through to locked and send no button
				// event.
				case QuestStatusTypes.Closed when showPreview:
					BackgroundStates_Inactive();
					QuestsButtonStates_InactiveBtn();
					break;
				default:
					BackgroundStates_Locked();
					break;
			}

			Status = status;
		}

		/// <summary>
		/// Posts the same event name that BackgroundStates_ActiveToInactiv sends, but
		/// asynchronously, and returns the Task so callers can wait for the transition before
		/// continuing.
		/// </summary>
		public Task PlayCollectedAnimation()
		{
			return _backgroundStates.PostStateMachineEventAsync("activeToInactiv");
		}

		/// <summary>
		/// Chooses off for inactive and on otherwise, then overrides both with empty when
		/// showRewards is false. For example, showRewards true with isInactive true gives off, and
		/// showRewards false always gives empty.
		/// </summary>
		public void SetMoreRewardsState(bool showRewards, bool isInactive, int amountOfRewards)
		{
			// The cast gives the conditional a delegate type, because two method groups alone have
			// no common type for the ?: operator.
			var moreRewardsAction = isInactive ? MoreRewardsStates_Off : (Action)MoreRewardsStates_On;
			// The reward count is written even when the empty state will hide the section.
			_rewardText.TextRenderer.Text = amountOfRewards.ToString();
			moreRewardsAction = showRewards ? moreRewardsAction : MoreRewardsStates_Empty;
			moreRewardsAction();
		}

		/// <summary>
		/// Marks the entry as special by setting the special background, hiding the difficulty
		/// level and putting the benefit machine on benefits.
		/// </summary>
		public void SetSpecial()
		{
			BackgroundTypeStates_Special();
			DificultyLevelStates_Hide();
			BenefitStates_Benefits();
		}

		/// <summary>
		/// A null list is ignored. Badges are appended in list order, and this method removes none
		/// that are already attached, so repeated calls add more.
		/// </summary>
		public void AttachBadges(List<AlbumSpecialItemBadgeUiControl> badges)
		{
			badges?.ForEach(badge => { _badgeHolder.AddLayoutElementAsChild(badge); });
		}

		/// <summary>
		/// Posts swapIntro on the item machine and returns its Task, unlike
		/// QuestItemStates_SwapIntro, which sends the same name synchronously.
		/// </summary>
		public Task SwapIntroAsync()
		{
			return _questItemStates.PostStateMachineEventAsync("swapIntro");
		}

		public Task SwapOutroAsync()
		{
			return _questItemStates.PostStateMachineEventAsync("swapOutro");
		}

		/// <summary>
		/// Sets the lock-icon node's Active flag and sends on or off to its sound-mode machine from
		/// the same flag, so both always agree after a call.
		/// </summary>
		public void SetSoundState(bool isActive)
		{
			// ReSharper disable once InvertIf
			_lockIconStates.Active = isActive;
			if (isActive) LockIconSoundMode_On();
			else LockIconSoundMode_Off();
		}

		#region IBackgroundSound

		/// <summary>
		/// IBackgroundSound starts and stops map directly to the true and false paths of
		/// SetSoundState.
		/// </summary>
		public void PlayMusic() => SetSoundState(true);

		public void StopMusic() => SetSoundState(false);
		#endregion IBackgroundSound

		#region Generated Methods

		/// <summary>
		/// Each generated method sends one literal event name synchronously to its node's
		/// StateMachine and returns nothing. The methods are named Node_State after the node field
		/// and state name they use.
		/// </summary>
		public void QuestItemStates_Hide() => _questItemStates.StateMachine.SendEvent("hide");
		public void QuestItemStates_Intro1() => _questItemStates.StateMachine.SendEvent("intro1");
		public void QuestItemStates_Intro2() => _questItemStates.StateMachine.SendEvent("intro2");
		public void QuestItemStates_Intro3() => _questItemStates.StateMachine.SendEvent("intro3");
		public void QuestItemStates_Intro4() => _questItemStates.StateMachine.SendEvent("intro4");
		public void QuestItemStates_IntroDefault() => _questItemStates.StateMachine.SendEvent("introDefault");
		public void QuestItemStates_IntroProbab() => _questItemStates.StateMachine.SendEvent("introProbab");
		public void QuestItemStates_Static() => _questItemStates.StateMachine.SendEvent("static");
		public void QuestItemStates_OutroQuest() => _questItemStates.StateMachine.SendEvent("outroQuest");
		public void QuestItemStates_SwapIntro() => _questItemStates.StateMachine.SendEvent("swapIntro");
		public void QuestItemStates_SwapOutro() => _questItemStates.StateMachine.SendEvent("swapOutro");
		/// <summary>
		/// Background machine events. SetStatusState uses only active, inactive and locked; the
		/// transition events are there for direct use.
		/// </summary>
		public void BackgroundStates_HideBg() => _backgroundStates.StateMachine.SendEvent("hideBg");
		public void BackgroundStates_Active() => _backgroundStates.StateMachine.SendEvent("active");
		public void BackgroundStates_Inactive() => _backgroundStates.StateMachine.SendEvent("inactive");
		public void BackgroundStates_ActiveToInactiv() => _backgroundStates.StateMachine.SendEvent("activeToInactiv");
		public void BackgroundStates_Locked() => _backgroundStates.StateMachine.SendEvent("locked");
		public void BackgroundStates_LockedToActiv() => _backgroundStates.StateMachine.SendEvent("lockedToActiv");
		public void BackgroundStates_InactivToActiv() => _backgroundStates.StateMachine.SendEvent("inactivToActiv");
		/// <summary>
		/// daily is not sent by any method above; special and megaWin come from SetSpecial and
		/// SetProbabilityState.
		/// </summary>
		public void BackgroundTypeStates_Daily() => _backgroundTypeStates.StateMachine.SendEvent("daily");
		public void BackgroundTypeStates_Special() => _backgroundTypeStates.StateMachine.SendEvent("special");
		public void BackgroundTypeStates_MegaWin() => _backgroundTypeStates.StateMachine.SendEvent("megaWin");
		/// <summary>
		/// UpdateRemainingSpins uses default and intro on the spins banner.
		/// </summary>
		public void SpinsLeftMegaWin_Default() => _spinsLeftMegaWin.StateMachine.SendEvent("default");
		public void SpinsLeftMegaWin_Intro() => _spinsLeftMegaWin.StateMachine.SendEvent("intro");
		public void SpinsLeftMegaWin_Outro() => _spinsLeftMegaWin.StateMachine.SendEvent("outro");
		public void SpinsLeftMegaWin_Static1() => _spinsLeftMegaWin.StateMachine.SendEvent("static1");
		public void QuestMissionStates_HideMission() => _questMissionStates.StateMachine.SendEvent("hideMission");
		public void QuestMissionStates_ActivMission() => _questMissionStates.StateMachine.SendEvent("activMission");
		public void QuestMissionStates_InactivMission() => _questMissionStates.StateMachine.SendEvent("inactivMission");
		public void QuestMissionStates_ActivToInactivMission() => _questMissionStates.StateMachine.SendEvent("activToInactivMission");
		public void QuestMissionStates_InactivToActivMission() => _questMissionStates.StateMachine.SendEvent("inactivToActivMission");
		public void QuestMissionStates_IntroMission() => _questMissionStates.StateMachine.SendEvent("introMission");
		public void QuestMissionStates_CollectedMission() => _questMissionStates.StateMachine.SendEvent("collectedMission");
		/// <summary>
		/// SetMachineIcon sends iconMachine; icon is for callers to switch back.
		/// </summary>
		public void IconStates_Icon() => _iconStates.StateMachine.SendEvent("icon");
		public void IconStates_IconMachine() => _iconStates.StateMachine.SendEvent("iconMachine");
		public void ProgressBarStates_HideProgress() => _progressBarStates.StateMachine.SendEvent("hideProgress");
		public void ProgressBarStates_ActivProgress() => _progressBarStates.StateMachine.SendEvent("activProgress");
		public void ProgressBarStates_InactivProgress() => _progressBarStates.StateMachine.SendEvent("inactivProgress");
		public void ProgressBarStates_ActivToInactivProgress() => _progressBarStates.StateMachine.SendEvent("activToInactivProgress");
		public void ProgressBarStates_InactivToActivProgress() => _progressBarStates.StateMachine.SendEvent("inactivToActivProgress");
		public void ProgressBarStates_IntroProgress() => _progressBarStates.StateMachine.SendEvent("introProgress");
		/// <summary>
		/// ShowImmediately sends staticBar and staticQuantity; the intro and done events are for
		/// animated updates.
		/// </summary>
		public void ProgressBarAnimStates_HideBar() => _progressBarAnimStates.StateMachine.SendEvent("hideBar");
		public void ProgressBarAnimStates_StaticBar() => _progressBarAnimStates.StateMachine.SendEvent("staticBar");
		public void ProgressBarAnimStates_IntroBar() => _progressBarAnimStates.StateMachine.SendEvent("introBar");
		public void ProgressBarQuantityStates_HideQuantity() => _progressBarQuantityStates.StateMachine.SendEvent("hideQuantity");
		public void ProgressBarQuantityStates_StaticQuantity() => _progressBarQuantityStates.StateMachine.SendEvent("staticQuantity");
		public void ProgressBarQuantityStates_IntroQuantity() => _progressBarQuantityStates.StateMachine.SendEvent("introQuantity");
		public void ProgressBarQuantityStates_DoneQuantity() => _progressBarQuantityStates.StateMachine.SendEvent("doneQuantity");
		/// <summary>
		/// SetProgress chooses between these two depending on whether the target exceeds 100.
		/// </summary>
		public void QuantityStates_Quantity() => _quantityStates.StateMachine.SendEvent("quantity");
		public void QuantityStates_Percent() => _quantityStates.StateMachine.SendEvent("percent");
		public void QuestTitleStates_HideDescription() => _questTitleStates.StateMachine.SendEvent("hideDescription");
		public void QuestTitleStates_ActivDescription() => _questTitleStates.StateMachine.SendEvent("activDescription");
		public void QuestTitleStates_InactivDescription() => _questTitleStates.StateMachine.SendEvent("inactivDescription");
		public void QuestTitleStates_ActivToInactivDescription() => _questTitleStates.StateMachine.SendEvent("activToInactivDescription");
		public void QuestTitleStates_InactivToActivDescription() => _questTitleStates.StateMachine.SendEvent("inactivToActivDescription");
		public void QuestTitleStates_IntroDescription() => _questTitleStates.StateMachine.SendEvent("introDescription");
		public void QuestTitleStates_CollectedDescription() => _questTitleStates.StateMachine.SendEvent("collectedDescription");
		/// <summary>
		/// The fallback of SetDifficultyAndBenefitState and SetSpecial both use this hide event on
		/// the difficulty-level machine.
		/// </summary>
		public void DificultyLevelStates_Hide() => _dificultyLevelStates.StateMachine.SendEvent("hide");
		public void DificultyLevelStates_Easy() => _dificultyLevelStates.StateMachine.SendEvent("easy");
		public void DificultyLevelStates_Normal() => _dificultyLevelStates.StateMachine.SendEvent("normal");
		public void DificultyLevelStates_Hard() => _dificultyLevelStates.StateMachine.SendEvent("hard");
		public void CounterStates_Hide() => _counterStates.StateMachine.SendEvent("hide");
		public void CounterStates_Show() => _counterStates.StateMachine.SendEvent("show");
		public void QuestsButtonPositionStates_DownPosition() => _questsButtonPositionStates.StateMachine.SendEvent("downPosition");
		public void QuestsButtonPositionStates_UpPosition() => _questsButtonPositionStates.StateMachine.SendEvent("upPosition");
		/// <summary>
		/// SetStatusState drives activeBtn, claimBtn, inactiveBtn and collectedBtn. hideBtn and
		/// collectedAnim are sent only when called directly.
		/// </summary>
		public void QuestsButtonStates_HideBtn() => _questsButtonStates.StateMachine.SendEvent("hideBtn");
		public void QuestsButtonStates_ActiveBtn() => _questsButtonStates.StateMachine.SendEvent("activeBtn");
		public void QuestsButtonStates_ClaimBtn() => _questsButtonStates.StateMachine.SendEvent("claimBtn");
		public void QuestsButtonStates_InactiveBtn() => _questsButtonStates.StateMachine.SendEvent("inactiveBtn");
		public void QuestsButtonStates_CollectedAnim() => _questsButtonStates.StateMachine.SendEvent("collectedAnim");
		public void QuestsButtonStates_CollectedBtn() => _questsButtonStates.StateMachine.SendEvent("collectedBtn");
		public void QuestsPlayBtnStates_StaticPlayBtn() => _questsPlayBtnStates.StateMachine.SendEvent("staticPlayBtn");
		public void QuestsPlayBtnStates_IntroPlayBtn() => _questsPlayBtnStates.StateMachine.SendEvent("introPlayBtn");
		/// <summary>
		/// Buttons are ButtonNodes with their own StateMachine, so these send up (and dis below) to
		/// the button itself rather than to a wrapper state node.
		/// </summary>
		public void QuestsPlayBtn_Up() => _questsPlayBtn.StateMachine.SendEvent("up");
		public void QuestsClaimBtn_Up() => _questsClaimBtn.StateMachine.SendEvent("up");
		public void InactivCtaStates_StaticGreyOut() => _inactivCtaStates.StateMachine.SendEvent("staticGreyOut");
		public void InactivCtaStates_OutroGreyOut() => _inactivCtaStates.StateMachine.SendEvent("outroGreyOut");
		/// <summary>
		/// SetMoreRewardsState picks among empty, on and off.
		/// </summary>
		public void MoreRewardsStates_Default() => _moreRewardsStates.StateMachine.SendEvent("default");
		public void MoreRewardsStates_Empty() => _moreRewardsStates.StateMachine.SendEvent("empty");
		public void MoreRewardsStates_On() => _moreRewardsStates.StateMachine.SendEvent("on");
		public void MoreRewardsStates_Off() => _moreRewardsStates.StateMachine.SendEvent("off");
		public void MoreRewardsStates_OutroMoreRewards() => _moreRewardsStates.StateMachine.SendEvent("outroMoreRewards");
		public void MoreRewardsBtn_Up() => _moreRewardsBtn.StateMachine.SendEvent("up");
		public void LearnMoreStates_Default() => _learnMoreStates.StateMachine.SendEvent("default");
		public void LearnMoreStates_Empty() => _learnMoreStates.StateMachine.SendEvent("empty");
		public void LearnMoreStates_On() => _learnMoreStates.StateMachine.SendEvent("on");
		public void LearnMoreStates_Off() => _learnMoreStates.StateMachine.SendEvent("off");
		public void LearnMoreStates_OutroLearnMore() => _learnMoreStates.StateMachine.SendEvent("outroLearnMore");
		public void LearnMoreBtn_Up() => _learnMoreBtn.StateMachine.SendEvent("up");
		public void LearnMoreBtn_Dis() => _learnMoreBtn.StateMachine.SendEvent("dis");
		public void MaxedOutStates_Hide() => _maxedOutStates.StateMachine.SendEvent("hide");
		public void MaxedOutStates_Show() => _maxedOutStates.StateMachine.SendEvent("show");
		public void BenefitAnimStates_HideBenefit() => _benefitAnimStates.StateMachine.SendEvent("hideBenefit");
		public void BenefitAnimStates_ActivBenefit() => _benefitAnimStates.StateMachine.SendEvent("activBenefit");
		public void BenefitAnimStates_InactivBenefit() => _benefitAnimStates.StateMachine.SendEvent("inactivBenefit");
		public void BenefitAnimStates_InactivToActivBenefit() => _benefitAnimStates.StateMachine.SendEvent("inactivToActivBenefit");
		public void BenefitAnimStates_ActivToInactivBenefit() => _benefitAnimStates.StateMachine.SendEvent("activToInactivBenefit");
		public void BenefitAnimStates_IntroBenefit() => _benefitAnimStates.StateMachine.SendEvent("introBenefit");
		/// <summary>
		/// The benefit machine receives difficulty, benefits, special and boxBenefit events from
		/// SetDifficultyAndBenefitState, SetSpecial and SetPrizeIcon; the last event sent wins.
		/// </summary>
		public void BenefitStates_Benefits() => _benefitStates.StateMachine.SendEvent("benefits");
		public void BenefitStates_Easy() => _benefitStates.StateMachine.SendEvent("easy");
		public void BenefitStates_Medium() => _benefitStates.StateMachine.SendEvent("medium");
		public void BenefitStates_Hard() => _benefitStates.StateMachine.SendEvent("hard");
		public void BenefitStates_Special() => _benefitStates.StateMachine.SendEvent("special");
		public void BenefitStates_BoxBenefit() => _benefitStates.StateMachine.SendEvent("boxBenefit");
		public void BenefitPositionStates_CenterReward() => _benefitPositionStates.StateMachine.SendEvent("centerReward");
		public void BenefitPositionStates_UpReward() => _benefitPositionStates.StateMachine.SendEvent("upReward");
		public void LockIconStates_HideLockedIcon() => _lockIconStates.StateMachine.SendEvent("hideLockedIcon");
		public void LockIconStates_ShowLockedIcon() => _lockIconStates.StateMachine.SendEvent("showLockedIcon");
		public void LockIconStates_OutroLockedIcon() => _lockIconStates.StateMachine.SendEvent("outroLockedIcon");
		/// <summary>
		/// SetSoundState sends these two to the sound-mode node, separate from the lock-icon
		/// visibility events above.
		/// </summary>
		public void LockIconSoundMode_On() => _lockIconSoundMode.StateMachine.SendEvent("on");
		public void LockIconSoundMode_Off() => _lockIconSoundMode.StateMachine.SendEvent("off");
		public void LockedTextStates_HideLockedTxt() => _lockedTextStates.StateMachine.SendEvent("hideLockedTxt");
		public void LockedTextStates_ShowLockedTxt() => _lockedTextStates.StateMachine.SendEvent("showLockedTxt");
		public void LockedTextStates_OutroLockedTxt() => _lockedTextStates.StateMachine.SendEvent("outroLockedTxt");
		public void StatesRibbon_Vis() => _statesRibbon.StateMachine.SendEvent("vis");
		public void StatesRibbon_Invis() => _statesRibbon.StateMachine.SendEvent("invis");
		/// <summary>
		/// SetRibbon sends on when a ribbon image is supplied.
		/// </summary>
		public void SpecialRibbonStates_Off() => _specialRibbonStates.StateMachine.SendEvent("off");
		public void SpecialRibbonStates_VIP() => _specialRibbonStates.StateMachine.SendEvent("VIP");
		public void SpecialRibbonStates_PRAS() => _specialRibbonStates.StateMachine.SendEvent("PRAS");
		public void SpecialRibbonStates_On() => _specialRibbonStates.StateMachine.SendEvent("on");
		public void SwapButtonStates_Hide() => _swapButtonStates.StateMachine.SendEvent("hide");
		public void SwapButtonStates_Show() => _swapButtonStates.StateMachine.SendEvent("show");
		/// <summary>
		/// The swap tooltip uses the shared default, intro and outro event names.
		/// </summary>
		public void SwapToolTip_Default() => _swapToolTip.StateMachine.SendEvent("default");
		public void SwapToolTip_Intro() => _swapToolTip.StateMachine.SendEvent("intro");
		public void SwapToolTip_Outro() => _swapToolTip.StateMachine.SendEvent("outro");
		public void SwapButton_Up() => _swapButton.StateMachine.SendEvent("up");
		public void SwapButton_Dis() => _swapButton.StateMachine.SendEvent("dis");
		#endregion Generated Methods
	}
}
