/*
 * A booster as the missions server returns it, with its id, type, status and lifespan.
 */
using Melretix.Missions.Models.Common;

namespace Melretix.Missions.Models.Boosters
{
    public class BoosterInfo
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public Lifespan Lifespan { get; set; }
    }
}
