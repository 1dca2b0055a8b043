/*
 * Abstract base for a landscape board-game popup screen: it declares the IBoardPanelScreen
 * operations that each concrete screen implements and supplies the shared timer, close and cleanup
 * plumbing. An injected countdown drives the main timer through StartTimer, which converts each
 * tick into display strings and hands them to the subclass's SetTimeText. Close only raises
 * CloseButtonClicked, so the subscriber decides what closing does. Dispose releases the injected
 * countdown, the tooltip controller and any promotion countdown a subclass has assigned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using ZALVETIA.Common.UI.UserInterface.BoardGames.Board;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.InfoTooltip;
using ZALVETIA.Common.UserInterface.Challenges;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Timer;
using Slots.Common.Utils;
using static Slots.Common.Utils.TypeExtensions;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Base
{
	public abstract class BoardGamePanelScreenBase : PopupV3Layout<InfinityChallengeBoardCloseParams>, IBoardPanelScreen
	{
  #region Properties

		public override OrientationInPortrait OrientationInPortrait { get; } = OrientationInPortrait.Landscape;

		public abstract ControlNode BoardHolder { get; }

	#endregion

  #region Events

		public event Action CloseButtonClicked;
		/// <summary>
		/// The roll, tutorial and skip-card events are virtual so a subclass can redirect them to
		/// its own buttons; CloseButtonClicked is not virtual and is raised only by Close.
		/// </summary>
		public virtual event Action RollButtonClicked;
		public virtual event Action TutorialButtonClicked;
		public virtual event Action BuySkipCardClicked;

  #endregion

  #region IBoardPanelScreen Methods

		public abstract void EnableAllButtons();

		public abstract void DisableAllButtons();

		public abstract void UpdateSkipMissionCardsCount(int cardsCount);

		public abstract void LockedSpinTooltipEnabled(bool enabled);

		public abstract void ShowRollButton(bool hasNotCompletedMission);

		public abstract void HideRollButton();

		public abstract void UpdateMultiplierPromoTimer(DateTime endTime, double multiplier);

		/// <summary>
		/// Called on every main countdown tick with the strings built by
		/// ChallengesHelper.GetTimeTexts in StartTimer.
		/// </summary>
		protected abstract void SetTimeText(IList<string> timeTexts);

		public abstract Task InitializeAsync(InfinityChallengeBoardPanelScreenParams initParams);

		public abstract Task InitializeRewardAsync(InfinityReward infinityReward, List<AlbumSpecialItemBadgeUiControl> itemBadgeUiControls, bool isGrandReward = false);

		public abstract void ShowSkipTooltip(bool show);

		public abstract void BuySkipCardRegularState();

		public abstract void BuySkipCardDefaultState();

		public abstract void BuySkipCardSaleState();

		public abstract void UpdateBuySkipCardPrice(double price);

		public abstract void SetCurrentBoardNumber(int number);

		public abstract void SetTotalBoardsCount(int boardsCount);

  #endregion

  #region Fields

		/// <summary>
		/// Injected through the constructor and disposed in Dispose, so this screen owns its
		/// lifetime.
		/// </summary>
		private readonly CountdownWrapper _countdownWrapper;

		protected readonly IBoardGameInfoTooltipControler GameInfoTooltipController;

		/// <summary>
		/// Left null until a subclass assigns it; StopPromotionTimer uses a null-conditional call,
		/// so stopping with no promotion running does nothing.
		/// </summary>
		protected CountdownWrapper PromoCountdownWrapper;

  #endregion

  #region Constructor

		protected BoardGamePanelScreenBase(ContainerNode node, CountdownWrapper countdownWrapper, IBoardGameInfoTooltipControler gameInfoTooltipController) : base(node)
		{
			_countdownWrapper = countdownWrapper;
			GameInfoTooltipController = gameInfoTooltipController;
		}

  #endregion

  #region Methods

		/// <summary>
		/// The task from ShowAsync is not returned, so callers cannot await the tooltip or see its
		/// exceptions.
		/// </summary>
		public void ShowInformationTooltip() => GameInfoTooltipController.ShowAsync();

		/// <summary>
		/// This override does not call Close, so back navigation never raises CloseButtonClicked.
		/// </summary>
		public override bool OnNavigateBack()
		{
			return true;
		}

		public override void Close()
		{
			// Base Close is not called; with no subscriber, closing has no effect.
			CloseButtonClicked?.Invoke();
		}

		protected void InitCoinsRewardFor(AbstractTextRendererNode textField, double coins)
		{
			textField.TextRenderer.Text = coins.ToShortenedString(4);
		}

		protected void StartTimer(DateTime remainingTime)
		{
			// Each tick value t goes through GetTimeTexts with false and the result is forwarded
			// to SetTimeText.
			_countdownWrapper.Initialize(t => SetTimeText(ChallengesHelper.GetTimeTexts(t, false)), remainingTime);
		}

		protected void StopPromotionTimer()
		{
			// The field keeps its reference after disposal, so Dispose reaches this wrapper again
			// later.
			PromoCountdownWrapper?.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			// Owned objects are released only on the disposing path; base.Dispose runs in both
			// cases.
			if (disposing)
			{
				_countdownWrapper.Dispose();
				GameInfoTooltipController.Dispose();
				StopPromotionTimer();
			}
			base.Dispose(disposing);
		}

  #endregion
	}
}
