/*
 * Maps a NotificationMessage to a step number, a players percentage and a notification type,
 * taking StepCount as StepNumber and Probability as PlayersPercentage.
 */
using Evtero.Ext;
using Slots.Common.API.Model.InfinityChallenge;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    /// <summary>
    /// message that you can see after spin
    /// </summary>
    public class StepNotificationMessage
    {
        public int StepNumber { get; }
        public int PlayersPercentage { get; }
        public InfinityChallengeSpinOption NotificationType { get; }

        public StepNotificationMessage(NotificationMessage message)
        {
            StepNumber = message.StepCount;
            PlayersPercentage = message.Probability;
            // Type text that cannot be parsed becomes Unknown.
            NotificationType = message.Type.ParseValuedEnum(InfinityChallengeSpinOption.Unknown);
        }
    }
}
