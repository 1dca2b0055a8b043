/*
 * Copies a spin response into read-only values: the spot, the segment, the parsed option, the raw
 * info, an optional step notification and the dice values.
 */
using Slots.Common.API.Model.InfinityChallenge;
using Evtero.Ext;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    /// <summary>
    /// Data you can get after spin
    /// </summary>
    public class SpinResult
    {
        public int SpotId { get; }
        public int SegmentId { get; }
        public InfinityChallengeSpinOption Option { get; }
        public object Info { get; }
        public StepNotificationMessage Notification { get; }
        public int[] Dices { get; }

        public SpinResult(InfinityChallengeSpinResponse response)
        {
            SpotId = response.SpotId;
            SegmentId = response.SegmentId;
            // Option text that cannot be parsed becomes Unknown.
            Option = response.Option.ParseValuedEnum(InfinityChallengeSpinOption.Unknown);
            Info = response.Info;
            // Null when the response has no step notification.
            Notification = response.StepNotification != null ? new StepNotificationMessage(response.StepNotification) : null;
            // Holds the response's own array, so a change made through either one shows in both.
            Dices = response.Dices;
        }
    }
}
