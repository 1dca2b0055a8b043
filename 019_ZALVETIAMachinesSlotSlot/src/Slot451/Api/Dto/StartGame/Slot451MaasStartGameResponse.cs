/*
 * Initial game state returned by StartGameAsync: the field, route, bet options, free-spin and
 * respin state, accumulated wins, mystery icon, scatter pay values, social jackpot bonus,
 * milestone data and configuration, personal jackpot configs, prize pools and the jackpot wheel.
 * It implements four shared interfaces, so it can be handed to shared code written against any of
 * them.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneConfiguration;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneUpdate;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.PersonalJackpot;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.Spin;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.StartGame
{
   public class Slot451MaasStartGameResponse : IMaasUserStatus, IPersonalJackpotStartGameResponse, IStartMilestoneDtoProvider, IMilestoneDtoProvider
   {
      public GameField GameField { get; set; }
      public NextRouteModel Route { get; set; }
      public MaasBetDto Bets { get; set; }
      /// <summary>
      /// UserBalance and UserStatus are two separate properties of the same MaasUserStatus type.
      /// </summary>
      public MaasUserStatus UserBalance { get; set; }
      public FreeSpinsDto FreeSpins { get; set; }
      public int OrbMode { get; set; }
      /// <summary>
      /// AccumulatedWin and ReSpinAccumulatedWin share one type but keep the overall and respin
      /// running wins apart.
      /// </summary>
      public Slot332AccumulatedWin AccumulatedWin { get; set; }
      public Slot451MysteryIcon MysteryIcon { get; set; }
      public Slot451RespinsCounterDto Respins { get; set; }
      /// <summary>
      /// Each entry pairs a scatter icon id with its double value.
      /// </summary>
      public List<Slot451MaasPayTableItem> ScatIcons { get; set; }
      public Slot332AccumulatedWin ReSpinAccumulatedWin { get; set; }
      public CommunalJackpotsBonusMessage SocialJackpotBonus { get; set; }
      public MaasUserStatus UserStatus { get; set; }
      public IDictionary<string, MilestoneItem> Milestones { get; set; }
      public IDictionary<string, MilestoneUpdateDto> MilestonesUpdate { get; set; }
      public PersonalJackpotConfigsDto PersonalJackpotConfigs { get; set; }
      public PrizePoolsDto PrizePools { get; set; }
      public IDictionary<string, List<MilestoneConfigurationItem>> MilestonesConfiguration { get; set; }
      /// <summary>
      /// Each wheel entry ties a jackpot id to an icon id and a multiplier id.
      /// </summary>
      public IList<Slot451WheelJackpotItemDto> JackpotWheel { get; set; }
   }
}
