using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Model.Progress;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.ReSpin.Boost;
using ZALVETIA.Machines.Slot.Slot.Slot390.Api.Dto.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot414.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.Spin
{
    /// <summary>
    /// The answer of a spin, a free spin and a re-spin (in the MAAS machines'
    /// answers' form): the field, the wins, the route, the balance, the free spins, the re-spins' counter and mode, and
    /// the re-spins' coins, boosts and collectors, each absent where the spin gave none.
    /// </summary>
    public class Slot367MaasSpinResponse
    {
        public GameField GameField { get; set; }

        public Combinations Combinations { get; set; }

        public WinInfo WinInfo { get; set; }

        public WinTypeModel WinType { get; set; }

        public NextRouteModel Route { get; set; }

        public long Bet { get; set; }

        public MaasUserStatus UserBalance { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public PierreMaasFreeSpinWon FreeSpinWon { get; set; }

        public Slot332AccumulatedWin AccumulatedWin { get; set; }

        public DefaultReSpinsCounters ReSpins { get; set; }

        /// <summary>The re-spins' mode as {Id}, as the family's first answers' readers (409's) take it.</summary>
        public Slot390RespinModeDto RespinMode { get; set; }

        public bool IsReSpinFromFreeSpin { get; set; }

        /// <summary>The coins on the re-spins' board: each cell's key ("reel_X_Y", as the boosts' keys) with its prizes by
        /// side ("left", "right").</summary>
        public Dictionary<string, Dictionary<string, long>> ScatValues { get; set; }

        public Slot367IconBoostUpgradesDto IconBoostUpgrades { get; set; }

        public Slot414CollectIconsDto CollectIcons { get; set; }

        public Slot367SocialJackpotDto SocialJackpot { get; set; }

        public MaasProgressUpdateModel ProgressUpdate { get; set; }
    }
}
