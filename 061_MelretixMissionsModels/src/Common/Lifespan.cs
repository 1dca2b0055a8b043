using System;

namespace Melretix.Missions.Models.Common
{
    /// <summary>
    /// When an entry starts and ends; either side may be absent.
    /// </summary>
    public class Lifespan
    {
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
    }
}
