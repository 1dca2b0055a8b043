/*
 * Holds the server's answer to a paid spin. Of the three spin answers, only this one has the bet,
 * win info, prize pools and personal jackpot. It shares new sticky icons, scatter icon values and
 * gathered free spins with the re-spin answer, and the re-spins won with the free spin answer.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Dto;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.Spin
{
    /// <summary>
    /// The server's answer to a paid spin, as its route provider reads it.
    /// </summary>
    public class Slot455MaasSpinResponse
    {
        public NextRouteModel Route { get; set; }

        public GameField GameField { get; set; }

        public Combinations Combinations { get; set; }

        public WinInfo WinInfo { get; set; }

        public WinTypeModel WinType { get; set; }

        public MaasUserStatus UserBalance { get; set; }

        public long Bet { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public PierreMaasFreeSpinWon FreeSpinWon { get; set; }

        /// <summary>
        /// The re-spins this spin awards, per mode. The re-spin answers then report their running
        /// counters instead.
        /// </summary>
        public Slot455RespinsWonDto RespinsWon { get; set; }

        public PrizePoolsDto PrizePools { get; set; }

        public PersonalJackpotDto PersonalJackpot { get; set; }

        public Slot355NewStickyIconsDto NewStickyIcons { get; set; }

        public List<Slot455IconValueDto> IconValues { get; set; }

        public Slot455FsFeatureDto FsFeatureData { get; set; }
    }
}
