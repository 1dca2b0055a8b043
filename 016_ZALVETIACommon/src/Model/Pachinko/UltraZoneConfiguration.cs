using System.Collections.Generic;

namespace ZALVETIA.Common.Model.Pachinko
{
    /// <summary>
    /// The ball-drop screen's round as the server sends it: the ball (a BallTypes value), the
    /// jackpot, the value of the spent tickets, the ticket values that bound each ball colour and
    /// the tubes, in the screen's order.
    /// </summary>
    public class UltraZoneConfiguration
    {
        public int BallTypeId { get; set; }

        public long Jackpot { get; set; }

        public long TicketsValue { get; set; }

        public long MinBlueValue { get; set; }

        public long MaxBlueValue { get; set; }

        public long MinPinkValue { get; set; }

        public long MaxPinkValue { get; set; }

        public long MinGoldValue { get; set; }

        public IList<TubeModel> Tubes { get; set; } = new List<TubeModel>();
    }
}
