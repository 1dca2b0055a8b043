/*
 * Mini-game result returned by MiniGameAsync, with the route, respin counters, rewards reused from
 * another slot's DTO, and OrbMode.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Slot.Slot.Slot390.Api.Dto.MiniGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.MiniGame
{
    public class Slot451MiniGameResponse : IRouteResponse
    {
        public NextRouteModel Route { get; set; }

        /// <summary>
        /// Computed from Route on every read, so Route must be set before this is read.
        /// </summary>
        public string NextRoute => Route.Next;

        public DefaultReSpinsCounters ReSpins { get; set; }
        
        public Slot390MiniGameRewardDto Rewards { get; set; }

        public int OrbMode { get; set; }
    }
}
