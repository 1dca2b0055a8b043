/*
 * Declares a disposable mission group that takes IChallengeMissionItem rows, a more-info tooltip,
 * and a flag for running the mission animation.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UI.UserInterface.Maze;

namespace ZALVETIA.Common.UserInterface.Challenges
{
    public interface IChallengesMissionsGroup : IDisposable
    {
        void InitializeMissions(List<IChallengeMissionItem> missions);

        void SetMoreInfoTooltip(MoreInfoTooltipBase tooltip);
        void RunMissionAnimation(bool isActive);
    }
}
