/*
 * Benefit kinds; InternalSpotInfo matches spot options by prefix against these members' String()
 * text.
 */
using Evtero.Ext;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    public enum BenefitType
    {
        Unknown,
        [Value("TICKET_")] Ticket,
        [Value("COLLECTIBLE_")] Collectible
    }
}
