/*
 * Holds the server's answer to a re-spin. Beside the common spin fields, it carries the free
 * spins' and the re-spins' accumulated wins apart, the running re-spin counters, social jackpot
 * data, new sticky icons, and the scatter icon values with the free spins they gather. It reuses
 * DTO types from machines 332, 355 and 379 and the PierreMaas types.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot379.Api.Dto.SocialJackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin
{
    /// <summary>
    /// The server's answer to a re-spin: the re-spins' counters, the icons made sticky and the values
    /// the scatter icons carry.
    /// </summary>
    public class Slot455MaasReSpinResponse
    {
        public NextRouteModel Route { get; set; }

        public GameField GameField { get; set; }

        public Combinations Combinations { get; set; }

        public WinTypeModel WinType { get; set; }

        public MaasUserStatus UserBalance { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public PierreMaasFreeSpinWon FreeSpinWon { get; set; }

        public PierreMaasFreeSpinAccumulatedWin AccumulatedWin { get; set; }

        /// <summary>
        /// Kept apart from AccumulatedWin, so the re-spins' total and the free spins' total arrive
        /// as separate fields.
        /// </summary>
        public Slot332AccumulatedWin ReSpinAccumulatedWin { get; set; }

        /// <summary>
        /// The counters left for each re-spin mode, where the spin and free spin answers carry only
        /// the re-spins won.
        /// </summary>
        public Slot455RespinsCounterDto Respins { get; set; }

        public Slot379SocialJackpotDto SocialJackpot { get; set; }

        public Slot355NewStickyIconsDto NewStickyIcons { get; set; }

        public List<Slot455IconValueDto> IconValues { get; set; }

        /// <summary>
        /// The free spins gathered so far, filled from the same scatter values listed in
        /// IconValues.
        /// </summary>
        public Slot455FsFeatureDto FsFeatureData { get; set; }
    }
}
