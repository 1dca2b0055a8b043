/*
 * Shape of the start-game result that StartGameAsync deserializes. It carries the board, route,
 * bet options, balance, free-spin and accumulated-win data, and the re-spin counters. It also
 * holds the restored milestones, previous sticky icons, icon values, linking positions and
 * average-bet info. It implements IMaasUserStatus and holds two separate MaasUserStatus
 * properties.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Model.Bet;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Progression;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.StartGame;

public class Slot442MaasStartGameResponse : IMaasUserStatus
{
    public GameField GameField { get; set; }
    public NextRouteModel Route { get; set; }
    public MaasBetDto Bets { get; set; }
    public MaasUserStatus UserBalance { get; set; }
    public FreeSpinsDto FreeSpins { get; set; }
    public Slot332AccumulatedWin AccumulatedWin { get; set; }
    public Slot442RespinsCounterDto Respins { get; set; }
    public MaasUserStatus UserStatus { get; set; }
    /// <summary>
    /// Uses Slot442RestoreMilestones, whose bowl entries default to colored instances and lack the
    /// normalizing setters of Slot442MilestoneModel.
    /// </summary>
    public Slot442RestoreMilestones Milestones { get; set; }
    public Slot355ReplacementsDto PreviousStickyIcons { get; set; }
    public List<Slot442IconValueDto> IconValues { get; set; }
    public List<Slot442IconValueDto> InitialIconValues { get; set; }
    public Slot442LinkingFeatureDto LinkingFeature { get; set; }

    public AverageBetInfoModel AverageBetInfo { get; set; }
    public TypedBetDto Bet { get; set; }
}
