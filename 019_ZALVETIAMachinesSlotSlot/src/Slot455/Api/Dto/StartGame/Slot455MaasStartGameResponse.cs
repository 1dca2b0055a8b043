/*
 * Carries the body that Slot455MaasApi.StartGameAsync returns: game field, next route, bets, user
 * balance and status, free spins, respins, accumulated wins, scatter icon values, jackpots, prize
 * pools and new sticky icons. Several of its parts reuse DTO types from the namespaces of other
 * slots.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.PersonalJackpot;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.StartGame
{
	public class Slot455MaasStartGameResponse : IMaasUserStatus, IPersonalJackpotStartGameResponse
	{
		public GameField GameField { get; set; }

		public NextRouteModel Route { get; set; }

		public MaasBetDto Bets { get; set; }

		/// <summary>
		/// UserStatus below has the same MaasUserStatus type, but it is a separate property, so
		/// each one is filled and read on its own.
		/// </summary>
		public MaasUserStatus UserBalance { get; set; }

		public FreeSpinsDto FreeSpins { get; set; }

		public Slot332AccumulatedWin AccumulatedWin { get; set; }

		public Slot455RespinsCounterDto Respins { get; set; }

		public List<Slot455MaasPayTableItem> ScatIcons { get; set; }

		public Slot336MaasJackpots Jackpots { get; set; }

		/// <summary>
		/// This property has the same type as AccumulatedWin but is separate from it, so the two
		/// totals never share a value.
		/// </summary>
		public Slot332AccumulatedWin ReSpinAccumulatedWin { get; set; }

		public CommunalJackpotsBonusMessage SocialJackpotBonus { get; set; }

		public MaasUserStatus UserStatus { get; set; }

		public PersonalJackpotConfigsDto PersonalJackpotConfigs { get; set; }

		public PrizePoolsDto PrizePools { get; set; }

		public Slot355NewStickyIconsDto NewStickyIcons { get; set; }
	}
}
