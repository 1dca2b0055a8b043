/*
 * Spot data whose option is classified by text: IsTicket and IsCollectible test whether the
 * option's String() text starts with the String() text of the matching BenefitType.
 */
using Evtero.Ext;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    public class InternalSpotInfo
    {
        public InfinityChallengeSpinOption SpotOptionType { get; set; }
        public int SpotId { get; set; }
        public object BenefitInfo { get; set; }

        public bool IsTicket()
        {
            return SpotOptionType.String().StartsWith(BenefitType.Ticket.String());
        }

        public bool IsCollectible()
        {
            return SpotOptionType.String().StartsWith(BenefitType.Collectible.String());
        }
    }
}
