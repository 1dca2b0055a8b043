using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Model.Progress;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot390.Api.Dto.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.StartGame
{
    /// <summary>
    /// The start's answer (in the MAAS machines' answers' form): the field, the
    /// route, the bets, the balance, the scatters' paytable, the jackpots, the free spins and the re-spins left going.
    /// </summary>
    public class Slot367MaasStartGameResponse
    {
        public GameField GameField { get; set; }

        public NextRouteModel Route { get; set; }

        public MaasBetDto Bets { get; set; }

        public MaasUserStatus UserStatus { get; set; }

        public List<Slot424MaasPayTableItem> ScatIcons { get; set; }

        public Slot336MaasJackpots Jackpots { get; set; }

        public CommunalJackpotsBonusMessage SocialJackpotBonus { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public Slot332AccumulatedWin AccumulatedWin { get; set; }

        public DefaultReSpinsCounters ReSpins { get; set; }

        /// <summary>The re-spins' mode as {Id}, as the family's first answers' readers (409's) take it.</summary>
        public Slot390RespinModeDto RespinMode { get; set; }

        /// <summary>The coins on the re-spins' board, in the spin's answer's form.</summary>
        public Dictionary<string, Dictionary<string, long>> ScatValues { get; set; }

        public MaasProgressStateModel ProgressState { get; set; }
    }
}
