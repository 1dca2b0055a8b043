using ZALVETIA.Machines.Slot.Slot.Slot379.Api.Dto.SocialJackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.Spin
{
    /// <summary>
    /// The social jackpots a re-spin answer awards, read as Slot379's.
    /// </summary>
    public class Slot367SocialJackpotDto : Slot379SocialJackpotDto
    {
    }
}
