/*
 * Describes the wheel feature's data. Slot450WheelStartDto is one wheel with its name, counters
 * and wedges, and each wedge holds an id and a prize made of a type string and a value.
 * Slot450WheelStatusDto lists wheels for start game. Slot450WheelDto pairs one wheel with the won
 * wedge and selection ids for spin and wheel results. Slot450WheelResponse is what
 * Slot450MaasApi.WheelSpinAsync returns.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Wheel
{
    public class Slot450WheelDto
    {
        public Slot450WheelStartDto Wheel { get; set; }
        public int WonWedgeId { get; set; }
        public int SelectionId { get; set; }
    }

    public class Slot450WheelPrizeDto
    {
        /// <summary>
        /// PrizeType is a free string, so these types do not fix the set of prize kinds.
        /// </summary>
        public string PrizeType { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// Wheel spin result that shared free spin and sku code can read through its two interfaces; it
    /// adds PlayedWheel, frames per bet and a social jackpot.
    /// </summary>
    public class Slot450WheelResponse : ZALVETIA.Machines.Shared.Maas.Features.FsSku.IFreeSpinsSkuDataResponse, ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin.IFreeSpinInfoContainableResponse
    {
        public ZALVETIA.Machines.Shared.Maas.Api.Dto.NextRouteModel Route { get; set; }
        public ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto.PierreMaasFreeSpinAccumulatedWin AccumulatedWin { get; set; }
        public ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto.WinInfo WinInfo { get; set; }
        public ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto.PierreMaasFreeSpinWon FreeSpinWon { get; set; }
        public ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin.FreeSpinsDto FreeSpins { get; set; }
        public ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.AverageBetDto AvgBet { get; set; }
        public ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus.MaasUserStatus UserBalance { get; set; }
        public Slot450WheelDto PlayedWheel { get; set; }
        public ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto.WinTypeModel WinType { get; set; }
        public IDictionary<string, ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone.MilestoneItem> Milestones { get; set; }
        public ZALVETIA.Machines.Shared.Maas.Features.SkuReward.SkuRewardData NextSkuReward { get; set; }
        public ZALVETIA.Machines.Shared.Maas.Features.SkuReward.SkuRewardData FinishedSkuReward { get; set; }
        public List<Dto.Frames.Slot450FramesByBetInfo> FramesByBetInfo { get; set; }
        public ZALVETIA.Machines.Slot.Slot.Slot379.Api.Dto.SocialJackpot.Slot379SocialJackpotDto SocialJackpot { get; set; }
    }

    public class Slot450WheelStartDto
    {
        public string WheelName { get; set; }
        public int CurrentCounter { get; set; }
        public int TotalCounter { get; set; }
        public IList<Slot450WheelWedgeDto> Wedges { get; set; }
    }

    public class Slot450WheelStatusDto
    {
        public IList<Slot450WheelStartDto> Wheels { get; set; }
    }

    public class Slot450WheelWedgeDto
    {
        public int WedgeId { get; set; }
        public Slot450WheelPrizeDto Prize { get; set; }
    }
}
