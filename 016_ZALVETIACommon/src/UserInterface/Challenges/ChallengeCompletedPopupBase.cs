/*
 * Shows the popup for a completed challenge. PostInitialize stores the challenge data and services
 * and then fills the popup: it formats the title with the upper-cased challenge name, writes or
 * animates the reward amount, passes any missions to a subclass hook, and starts loading the large
 * badge image. The reward counts up with an animation only when the reward has a non-zero promo
 * multiplier; otherwise static reward text is written. Each badge load gets a fresh cancellation
 * token, and Dispose cancels that token and stops the counting animation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Evtero.Scene.V3;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.CoinsFormating;
using Slots.Common.Images;

namespace ZALVETIA.Common.UserInterface.Challenges
{
	public abstract class ChallengeCompletedPopupBase : PopupV3<Unit>, IChallengeCompletePopup
	{
		/// <summary>
		/// Format string handed to CountingAnimator for the promo count-up, putting "*" before the
		/// counted value.
		/// </summary>
		private const string CoinSymbolPromoFormat = "*{0}";
		
		public event Action OnCTAClicked;

		protected IChallengesImageManager _challengesImageManager;
		
		protected List<ChallengeMission> _missionsInfo;
		
		protected LoadImageHelper _loadImageHelper;
		
		protected ChallengeInfo _challengeInfo;
		
		protected IChallengesCoinsFormatStrategyFactory _coinsFormatStrategyFactory;
		
		private CountingAnimator _countingAnimator;
		private CancellationTokenSource _tokenSourceLoadImage = new CancellationTokenSource();

		protected ChallengeCompletedPopupBase(ContainerNode root) : base(root)
		{
		}

		protected abstract BitmapTextNode TextComplete { get; }

		protected abstract BitmapTextNode RewardText { get; }

		protected abstract ContainerNode Badge { get; }
		
		public virtual void PostInitialize(IChallengesImageManager challengesImageManager, ChallengeInfo challengeInfo,
			IChallengesCoinsFormatStrategyFactory coinsFormatStrategyFactory, List<ChallengeMission> missionsInfo = null)
		{
			_challengeInfo = challengeInfo;
			_coinsFormatStrategyFactory = coinsFormatStrategyFactory;
			_missionsInfo = missionsInfo;
			_challengesImageManager = challengesImageManager;
			// When no image manager is given, _loadImageHelper stays null, which is why the helper
			// is later used only through null-conditional calls.
			_loadImageHelper = challengesImageManager?.GetLoadImageHelper();
			// Must run last, because InitializeInternal reads every field assigned above.
			InitializeInternal();
		}

		/// <summary>
		/// Default does nothing and completes at once; subclasses override it to show chest or
		/// ticket extras.
		/// </summary>
		public virtual Task InitExtraRewardAsync(Func<int, Task<ChestInfo>> chestsInfo, 
			Func<long, Task<Slots.Common.API.Model.LotteryTickets.Package>> ticketsInfo)
		{
			return Task.CompletedTask;
		}

		private void InitializeInternal()
		{
			if (TextComplete != null)
			{
				// The node's current text acts as the format string, so it should contain a {0}
				// slot for the name. After the first call the slot is gone, and formatting again
				// leaves the text unchanged.
				TextComplete.TextRenderer.Text = string.Format(TextComplete.TextRenderer.Text, (_challengeInfo.Name).ToUpper());
			}
			TryToRunCoinsAnimation();
			
			if (_missionsInfo != null)
			{
				InitializeMissionReward(_missionsInfo);
			}
			
			// Cancels a badge load started by an earlier PostInitialize before creating the token
			// for this one.
			_tokenSourceLoadImage.Cancel();
			_tokenSourceLoadImage = new CancellationTokenSource();
			if (!string.IsNullOrEmpty(_challengeInfo.Reward.BadgeUrlLarge) && Badge != null && _challengesImageManager != null)
			{
				_loadImageHelper?.LoadImageAsync(Badge, _challengesImageManager.GetFullImagePath(_challengeInfo.Reward.BadgeUrlLarge), false, _tokenSourceLoadImage.Token);
			}
		}

		private void TryToRunCoinsAnimation()
		{
			// A multiplier of zero means no promo, and returning here also keeps the division
			// below from dividing by zero.
			if (_challengeInfo.Reward.PromoMultiplier == 0)
			{
				RewardText.TextRenderer.Text = ChallengesHelper.GetRewardText(_coinsFormatStrategyFactory, _challengeInfo.Reward.Coins, _challengeInfo.Reward.LegacyPoint, true);
				return;
			}

			// Counts from the unmultiplied amount up to the full reward, e.g. Coins 3000 with
			// multiplier 3 runs from 1000 to 3000.
			_countingAnimator = new CountingAnimator(_challengeInfo.Reward.Coins / _challengeInfo.Reward.PromoMultiplier, _challengeInfo.Reward.Coins, 
				RewardText, CoinSymbolPromoFormat);
			_countingAnimator.Start();
		}

		protected virtual void InitializeMissionReward(List<ChallengeMission> missionsInfo)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Cancelling first stops a pending badge load before its helper is disposed.
				_tokenSourceLoadImage.Cancel();
				_loadImageHelper?.Dispose();
				_countingAnimator?.Stop();
			}
			
			base.Dispose(disposing);
		}
	}
}
