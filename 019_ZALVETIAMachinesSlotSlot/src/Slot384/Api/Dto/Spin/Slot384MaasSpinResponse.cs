/*
 * Holds the server's answer to a paid spin, which the spin route passes through its spin adapt
 * step into Slot384's spin model.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneUpdate;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.Spin
{
    /// <summary>
    /// The server's answer to a Slot384 spin.
    /// </summary>
    public class Slot384MaasSpinResponse
    {
        public WinInfo WinInfo { get; set; }
        public GameField GameField { get; set; }
        public PierreMaasFreeSpinWon FreeSpinWon { get; set; }
        public Combinations Combinations { get; set; }
        public WinTypeModel WinType { get; set; }
        public NextRouteModel Route { get; set; }
        /// <summary>
        /// Bet and average bet are whole amounts of type long, as the answer gives them.
        /// </summary>
        public long Bet { get; set; }
        public long AverageBet { get; set; }
        public MaasUserStatus UserBalance { get; set; }
        public FreeSpinsDto FreeSpins { get; set; }
        /// <summary>
        /// The pick bonus part stays a raw JSON object, so its shape is fixed by whatever reads it,
        /// not by this type.
        /// </summary>
        public JObject PickBonusData { get; set; }
        /// <summary>
        /// Milestone updates, each under a string key.
        /// </summary>
        public IDictionary<string, MilestoneUpdateDto> MilestonesUpdate { get; set; }
    }
}
