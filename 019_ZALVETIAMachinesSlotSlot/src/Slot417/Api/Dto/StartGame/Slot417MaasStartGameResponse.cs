/*
 * Shape of the start route's reply, implementing the user status, first-time experience and
 * personal jackpot start-game interfaces. It carries the field, route, bets, balance, free-spin
 * and re-spin state, and the mystery icon. It also holds the ScatIcons items, award zone, jackpot
 * configs, prize pools and first-time experience data.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.PersonalJackpot;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Dto;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Dto;
using ZALVETIA.Machines.Shared.Slot.FirstOpen.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.CashIcon;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin;


namespace ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.StartGame
{
    public class Slot417MaasStartGameResponse : 
        IMaasUserStatus,
        IFirstTimeUserExperienceFeatureResponse,
        IPersonalJackpotStartGameResponse
    {
        public GameField GameField { get; set; }
        public NextRouteModel Route { get; set; }
        public MaasBetDto Bets { get; set; }
        public MaasUserStatus UserBalance { get; set; }
        public FreeSpinsDto FreeSpins { get; set; }
        /// <summary>
        /// Both accumulated wins here use the Slot332 type, whereas the re-spin reply types
        /// AccumulatedWin as the PierreMaas free-spin win.
        /// </summary>
        public Slot332AccumulatedWin AccumulatedWin { get; set; }
        public Slot417MysteryIcon MysteryIcon { get; set; }
        public Slot417RespinsCounterDto Respins { get; set; }
        public List<Slot417PayTableItem> ScatIcons { get; set; }
        public Slot332AccumulatedWin ReSpinAccumulatedWin { get; set; }
        /// <summary>
        /// UserStatus and UserBalance are two separate properties of the same MaasUserStatus type.
        /// </summary>
        public MaasUserStatus UserStatus { get; set; }
        public AwardZoneDto AwardZone { get; set; }
        public PersonalJackpotConfigsDto PersonalJackpotConfigs { get; set; }
        public PrizePoolsDto PrizePools { get; set; }
        public FirstTimeUserExperienceFeature FirstTimeUserExperienceFeature { get; set; }
    }
    
    /// <summary>
    /// A separate type from Slot417PayTableItem despite the near-identical name, with lowercase
    /// members and a list of double prizes.
    /// </summary>
    public class Slot417PaytableItem
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<double> prizes { get; set; }
    }
}
