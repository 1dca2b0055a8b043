/*
 * Builds the board-game challenge UI controls that themed board factories share. The board,
 * indicator, map and tutorial screens are left abstract for subclasses to supply. Each builder
 * goes through the injected control factory and passes the subclass's GameCommonFeature as the
 * attribute value. Popups that show remote art first preload a fresh dynamic-assets object using
 * the id last given to SetRemoteAssetsId, then create the control and hand it the loaded assets.
 * Callers therefore need to set that id before asking for those popups; until then it holds the
 * int default of 0.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.Model;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.Challenges;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Benefits;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.BoardComplete;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.BoardTransitionPopup;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.ErrorPopup;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Mission;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.MissionComplete;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Reward;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.SkipCardPurchasePopup;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Character;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.DynamicAssets;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Map;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Tutorial;
using Slots.Common;
using Slots.Common.API;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base
{
	public abstract class BoardChallengeGameUiControlFactoryBase : IBoardChallengeGameUiControlFactory
	{
		protected readonly SlotsGame _game;
		protected readonly IDynamicAssetsService _assetsService;
		protected readonly IUiControlFactory ControlFactory;
		protected readonly IEventAggregator EventAggregator;
		
		/// <summary>
		/// Invoked on each BoardUserAvatarAsync call, so the provider is fetched every time instead
		/// of being cached like the image manager.
		/// </summary>
		protected readonly Func<IUserAvatarProvider> AvatarProviderFunc;
		private readonly Func<IChallengesImageManager> _challengesImageManagerFunc;
		private readonly IAlbumSpecialItemBadgeFactory _specialItemsBadgeFactory;
		
		/// <summary>
		/// Backing field for ChallengesImageManager; it stays null until that property is first
		/// read.
		/// </summary>
		private IChallengesImageManager _challengesImageManager;
		/// <summary>
		/// Passed to every PreloadAsync call in this class. It stays 0 until SetRemoteAssetsId is
		/// called, and a later change affects only popups built after it.
		/// </summary>
		protected int _remoteAssetsId;
		/// <summary>
		/// Attribute value that most builders here pass to ControlFactory; each subclass supplies
		/// its own.
		/// </summary>
		protected abstract string GameCommonFeature { get; }
		public abstract Task<IInfinityChallengeBoardUiControl> InfinityChallengeBoardScreenAsync(InfinityChallengeBoardType boardType);
		public abstract Task<IChallengesIndicatorScreen> InfinityChallengeIndicatorScreenAsync(ChallengeInfo challengeInfo,IndicatorMode indicatorMode);
		public abstract Task<IInfinityChallengeMapScreen> InfinityChallengeMapScreenAsync();
		public abstract IInfinityChallengeTutorialUiControl InfinityChallengeTutorialItemAsync(int index);
		public abstract Task<IInfinityChallengeTutorialPopup> InfinityChallengeTutorialPopupAsync(BoardReward reward);

		/// <summary>
		/// Lazy creation: the delegate runs on the first read and the result is reused afterwards.
		/// If the delegate returns null, the ?? operator runs it again on the next read.
		/// </summary>
		protected IChallengesImageManager ChallengesImageManager => _challengesImageManager ?? (_challengesImageManager = _challengesImageManagerFunc());

		protected BoardChallengeGameUiControlFactoryBase(SlotsGame game,
			IDynamicAssetsService assetsService,
			IUiControlFactory controlFactory,
			IEventAggregator eventAggregator,
			Func<IUserAvatarProvider> avatarProviderFunc,
			Func<IChallengesImageManager> challengesImageManagerFunc,
			IAlbumSpecialItemBadgeFactory specialItemsBadgeFactory)
		{
			_game = game;
			AvatarProviderFunc = avatarProviderFunc;
			ControlFactory = controlFactory;
			EventAggregator = eventAggregator;
			_challengesImageManagerFunc = challengesImageManagerFunc;
			_specialItemsBadgeFactory = specialItemsBadgeFactory;
			_assetsService = assetsService;
		}
		
		/// <summary>
		/// Pass-through so that holders of this factory can build any UiControl type with their own
		/// attribute values.
		/// </summary>
		public Task<T> CreateAndInitializeAsync<T>(params object[] attributeValues) where T : UiControl
		{
			return ControlFactory.CreateAndInitializeAsync<T>(attributeValues);
		}

		public void SetRemoteAssetsId(int assetsId)
		{
			_remoteAssetsId = assetsId;
		}
		
		public virtual async Task<ICharacter> BoardUserAvatarAsync(string avatarId, string userSnId)
		{
			// The scene control is created first and then initialized with the provider and both
			// ids, so the returned character is ready to use.
			UserCharacterSceneUiControl control = await ControlFactory.CreateAndInitializeAsync<UserCharacterSceneUiControl>(GameCommonFeature);
			control.Initialize(AvatarProviderFunc(), avatarId, userSnId);
			return control;
		}

		public virtual async Task<IInfinityChallengeBoardCompletePopup> InfinityChallengeBoardCompletePopupAsync(BoardReward reward)
		{
			// The preload finishes before the control exists, so Initialize receives assets that
			// are already loaded.
			CompleteBoardDynamicAssets assets = new CompleteBoardDynamicAssets(_game, _assetsService);
			await assets.PreloadAsync(_remoteAssetsId);

			var screen = await ControlFactory.CreateAndInitializeAsync<InfinityChallengeBoardCompletePopup>(GameCommonFeature);
			screen.Initialize(assets, reward);
			return screen;
		}

		public async Task<IPopupBenefitUiControl> PopupBenefitUiControlAsync()
		{
			return await ControlFactory.CreateAndInitializeAsync<CollectiblesBenefitUiControl>(GameCommonFeature);
		}

		/// <summary>
		/// Declared to return the base popup type, so an override can return a themed subclass
		/// instead.
		/// </summary>
		public virtual async Task<InfinityChallengeCompleteMissionPopupBase> InfinityChallengeCompleteMissionPopupAsync()
		{
			return await ControlFactory.CreateAndInitializeAsync<InfinityChallengeCompleteMissionPopup>(GameCommonFeature);
		}

		public virtual async Task<IInfinityChallengeErrorPopup> InfinityChallengeErrorPopupAsync()
		{
			// A new assets object is built on every call; nothing is shared or cached between
			// popups.
			var assets = new InfinityCommonDynamicAssetsBase(_game, _assetsService);
			await assets.PreloadAsync(_remoteAssetsId);

			var screen = await ControlFactory.CreateAndInitializeAsync<InfinityChallengeErrorPopup>(GameCommonFeature);
			screen.InitializeDynamicAssets(assets);
			return screen;
		}
		
		public virtual async Task<IInfinityChallengeMissionPopup> InfinityChallengeMissionPopupAsync()
		{
			return await ControlFactory.CreateAndInitializeAsync<InfinityChallengeMissionPopup>(GameCommonFeature);
		}

		public virtual async Task<IInfinityChallengeRewardPopup> InfinityChallengeRewardPopupAsync(double reward,
			InfinityChallengeSpinOption spinOption,
			InfinityChallengeRewardType rewardType)
		{
			RewardPopupDynamicAssets assets = new RewardPopupDynamicAssets(_game, _assetsService);
			await assets.PreloadAsync(_remoteAssetsId);

			var screen = await ControlFactory.CreateAndInitializeAsync<InfinityChallengeRewardPopup>(GameCommonFeature);
			screen.InitializeDynamicAssets(assets);
			// The assets are attached before the reward amount, spin option and reward type are
			// set.
			screen.Initialize(reward, spinOption, rewardType);
			return screen;
		}

		public virtual async Task<IInfinityChallengeShrinkingCard> InfinityChallengeShrinkingCardAsync()
		{
			return await ControlFactory.CreateAndInitializeAsync<InfinityChallengeShrinkingCard>(GameCommonFeature);
		}

		public virtual async Task<ISkipCardPurchasePopup> SkipCardPurchasePopupAsync()
		{
			var assets = new InfinityCommonDynamicAssetsBase(_game, _assetsService);
			await assets.PreloadAsync(_remoteAssetsId);

			// Unlike the other builders, this call passes no attribute value, so GameCommonFeature
			// is not used for this popup.
			var screen = await ControlFactory.CreateAndInitializeAsync<SkipCardPurchasePopup>();
			screen.InitializeDynamicAssets(assets);
			return screen;
		}

		public virtual async Task<BoardGameTransitionScreen> TransitionScreenAsync()
		{
			return await ControlFactory.CreateAndInitializeAsync<BoardGameTransitionScreen>(GameCommonFeature);
		}
		
		
		/// <summary>
		/// Available to subclasses. It always asks the badge factory for the Regular size and
		/// forwards the caller's token for cancellation.
		/// </summary>
		protected async Task<LayoutElementUiControl> GetAlbumSpecialItemBadgeAsync(CancellationToken token)
		{
			return await _specialItemsBadgeFactory.GetSpecialItem(SpecialItemBadgeSize.Regular, token);
		}

	}
}
