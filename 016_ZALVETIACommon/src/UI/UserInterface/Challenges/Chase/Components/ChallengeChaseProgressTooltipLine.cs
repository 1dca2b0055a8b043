/*
 * Holds one row of a chase progress tooltip: the progress and reward text nodes plus a callback
 * taking a bool, all fixed at construction.
 */
using System;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase.Components
{
    public class ChallengeChaseProgressTooltipLine
    {
        public BitmapTextNode Progress { get; }

        public BitmapTextNode Reward { get; }

        public Action<bool> Complete { get; }

        public ChallengeChaseProgressTooltipLine(
            BitmapTextNode progress, BitmapTextNode reward, Action<bool> complete)
        {
            Progress = progress;
            Reward = reward;
            Complete = complete;
        }
    }
}
