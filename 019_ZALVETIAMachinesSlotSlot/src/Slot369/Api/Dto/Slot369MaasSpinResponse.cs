/*
 * Holds the server's answer to a spin, free spin or wheel spin until the spin route provider reads
 * it into the spin model. Route and GameField are read there without a null check, while absent
 * win, balance and free-spin parts count as zero.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto
{
    /// <summary>A spin's, free spin's or wheel spin's answer: the field, combinations, win, free spins and the wheel's sector won.</summary>
    public class Slot369MaasSpinResponse
    {
        public NextRouteModel Route { get; set; }

        public GameField GameField { get; set; }

        public Combinations Combinations { get; set; }

        public WinInfo WinInfo { get; set; }

        public WinTypeModel WinType { get; set; }

        public long Bet { get; set; }

        public MaasUserStatus UserBalance { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public PierreMaasFreeSpinWon FreeSpinWon { get; set; }

        public PierreMaasFreeSpinAccumulatedWin AccumulatedWin { get; set; }

        public Slot369WheelDto Wheel { get; set; }
    }
}
