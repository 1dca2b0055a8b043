/*
 * Holds the server's answer to a free spin. Unlike the paid spin answer, it has no bet, win info,
 * jackpot or sticky icon data, and it adds the free spins' accumulated win.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.FreeSpins
{
    /// <summary>
    /// The server's answer to a free spin: the win is the free spins' accumulated win.
    /// </summary>
    public class Slot455MaasFreeSpinResponse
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
        /// The re-spins a free spin may award, by mode, in the same type the paid spin answer uses.
        /// </summary>
        public Slot455RespinsWonDto RespinsWon { get; set; }
    }
}
