/*
 * Declares a disposable challenges center screen with root and tab nodes, a default type, a
 * coin-format factory and an active flag. It receives a scene holder, a tab panel, and center info
 * with per-type items.
 */
using System;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UI.UserInterface.Challenges;
using Slots.Common.API.Model.Challenges;
using Evtero.Scene.V3;
using Slots.Common.FeatureChecker;
using Evtero.Scene.V3.Widgets;
using Slots.Common.CoinsFormating;

namespace ZALVETIA.Common.UserInterface.Challenges
{
    public interface IChallengesCenterScreen: IDisposable
    {
        AbstractNode Root { get; }
        ControlNode Tabs { get; }

        ChallengeType DefaultType { get; }
        IChallengesCoinsFormatStrategyFactory CoinsFormatStrategyFactory { get; }

        bool IsActive { get; set; }

        void SetChallengeSceneHolder(ContainerNode sceneHolder);
        void SetActiveTab(ChallengeType challengeType);
        void SetTabPannel(IChallengeCenterButtonsItem challengeType);

        /// <summary>
        /// challengeCenterItems maps ChallengeType keys to ChallengeCenterItemBase values and is
        /// passed alongside the center info and the feature checker.
        /// </summary>
        void InitializeData(ChallengeCenterInfo challengesCenterInfo, IFeaturesChecker featuresChecker,
            System.Collections.Generic.Dictionary<ChallengeType, ChallengeCenterItemBase> challengeCenterItems);
    }
}
