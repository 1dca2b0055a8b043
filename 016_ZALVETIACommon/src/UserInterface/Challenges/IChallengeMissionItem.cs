/*
 * Declares a disposable mission row exposing its info button, progress bar, text nodes, and icon
 * and event-score placeholders. Data comes through InitializeData, while image and coin-format
 * services come through PostInitialize.
 */
using System;
using ZALVETIA.Common.Model.Challenges;
using Slots.Common.API.Model.Challenges;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.CoinsFormating;

namespace ZALVETIA.Common.UserInterface.Challenges
{
    public interface IChallengeMissionItem : IDisposable
    {
        ButtonNode InfoButton { get; }
        
        AbstractNode Mission { get; }
        
        ProgressBarNode ProgressBar { get; }
        
        BitmapTextNode ProgressNumber { get; }

        MultilineBitmapTextNode Description { get; }
        ContainerNode PlaceholderIcon { get; }
        
        ContainerNode EventScorePlaceholder { get; }

        BitmapTextNode Reward { get; }
        
        void StartAnimation();
        
        /// <summary>
        /// Takes only an x coordinate, as an int.
        /// </summary>
        void SetPosition(int positionX);
        
        /// <summary>
        /// challengeIsComplete defaults to false when the caller leaves it out.
        /// </summary>
        void InitializeData(ChallengeMission missionInfo, ChallengeType type, bool challengeIsComplete = false);
        void PostInitialize(IChallengesImageManager challengesImageManager,
            IChallengesCoinsFormatStrategyFactory coinsFormatStrategyFactory);
    }
}
