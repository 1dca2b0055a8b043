/*
 * Holds the server's answer to a free spin, which the free spin route reads into Slot384's spin
 * model. Unlike the spin answer it carries no bet, average bet, pick bonus or milestones.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.FreeSpins
{
    /// <summary>
    /// The server's answer to a Slot384 free spin.
    /// </summary>
    public class Slot384MaasFreeSpinResponse
    {
        public NextRouteModel Route { get; set; }
        public GameField GameField { get; set; }
        public WinInfo WinInfo { get; set; }
        public WinTypeModel WinType { get; set; }
        public Combinations Combinations { get; set; }
        public FreeSpinsDto FreeSpins { get; set; }
        /// <summary>
        /// The one field the spin answer lacks: the free spins' accumulated win.
        /// </summary>
        public PierreMaasFreeSpinAccumulatedWin AccumulatedWin { get; set; }
        public PierreMaasFreeSpinWon FreeSpinWon { get; set; }
        public MaasUserStatus UserBalance { get; set; }
    }
}
