/*
 * Keeps one board-game UI control factory current for the enabled board-game feature and
 * re-chooses it whenever the features checker reports a status update. Each theme's factory comes
 * from an injected delegate and is created only when the chosen theme changes, so repeated updates
 * with the same result keep the same instance. InfinityUiControlFactory stays null until the first
 * update event. When no board-game feature is enabled, it keeps its last value.
 */
using System;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.InfinityGame;
using ZALVETIA.Common.UI.UserInterface.OctopusTreasure.Base;
using ZALVETIA.Common.UI.UserInterface.SetInStone.Base;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Base;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base
{
	/// <summary>
	/// Picks one themed factory from the enabled features, checked in fixed priority: Lornetra,
	/// Octopus, SetInStone, then Infinity.
	/// </summary>
	public class BoardGameUiControlFactoryResolver
	{
		private readonly IFeaturesChecker _featuresChecker;
		private readonly Func<InfinityChallengeUiControlFactory> _infinityChallengeScreenFactoryFunc;
		private readonly Func<LornetraBoardGameUiControlFactory> _lornetraChallengeScreenFactoryFunc;
		private readonly Func<OctopusTreasureUiControlFactory> _octopusScreenFactoryFunc;
		private readonly Func<SetInStoneUiControlFactory> _setInStoneScreenFactoryFunc;
		/// <summary>
		/// Delegate that produced the current InfinityUiControlFactory; ReinitFactoryFunc compares
		/// against it to avoid recreating the factory.
		/// </summary>
		private Func<IBoardChallengeGameUiControlFactory> _currentFactoryFunc;

		public IBoardChallengeGameUiControlFactory InfinityUiControlFactory { get; private set; }

		public BoardGameUiControlFactoryResolver(IFeaturesChecker featuresChecker,
			Func<InfinityChallengeUiControlFactory> infinityChallengeScreenFactoryFunc,
			Func<LornetraBoardGameUiControlFactory> lornetraChallengeScreenFactoryFunc,
			Func<OctopusTreasureUiControlFactory> octopusScreenFactoryFunc,
			Func<SetInStoneUiControlFactory> setInStoneScreenFactoryFunc)
		{
			_featuresChecker = featuresChecker;
			_infinityChallengeScreenFactoryFunc = infinityChallengeScreenFactoryFunc;
			_lornetraChallengeScreenFactoryFunc = lornetraChallengeScreenFactoryFunc;
			_octopusScreenFactoryFunc = octopusScreenFactoryFunc;
			_setInStoneScreenFactoryFunc = setInStoneScreenFactoryFunc;
			// This subscription is the only trigger for selection; the constructor does not choose
			// a factory itself.
			_featuresChecker.OnFeaturesStatusUpdated += FeaturesStatusUpdated;
		}

		private void FeaturesStatusUpdated()
		{
			Initialize();
		}

		private void Initialize()
		{
			if (_featuresChecker.IsEnabled(FeatureType.BoardGameLornetra))
			{
				ReinitFactoryFunc(_lornetraChallengeScreenFactoryFunc);
			}
			else if (_featuresChecker.IsEnabled(FeatureType.BoardGameOctopus))
			{
				ReinitFactoryFunc(_octopusScreenFactoryFunc);
			}
			else if (_featuresChecker.IsEnabled(FeatureType.BoardGameSetInStone))
			{
				ReinitFactoryFunc(_setInStoneScreenFactoryFunc);
			}
			else if (_featuresChecker.IsEnabled(FeatureType.BoardGameInfinity))
			{
				ReinitFactoryFunc(_infinityChallengeScreenFactoryFunc);
			}
		}

		private void ReinitFactoryFunc(Func<IBoardChallengeGameUiControlFactory> newUiControlFactoryFunc)
		{
			// Each field holds one delegate instance, so choosing the same theme again compares
			// equal and the existing factory is kept. For example, two updates that both pick
			// Octopus invoke the Octopus delegate only once.
			if (_currentFactoryFunc != newUiControlFactoryFunc)
			{
				InfinityUiControlFactory = newUiControlFactoryFunc();
				_currentFactoryFunc = newUiControlFactoryFunc;
			}
		}
	}
}
