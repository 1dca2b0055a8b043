using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto
{
    /// <summary>
    /// The re-spins counters the server sends with a route's answer.
    /// </summary>
    public class DefaultReSpinsCounters
    {
        public List<DefaultReSpinsCounter> Counters { get; set; }
    }
}
