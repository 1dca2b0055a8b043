using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.FreeSpins
{
    /// <summary>
    /// The server's answer to the player's choice of a free spins' mode: the next route and the free spins won.
    /// </summary>
    public class Slot384MaasSelectFreeSpinModeResponse
    {
        public NextRouteModel Route { get; set; }
        public Slot384FreeSpinSelectionRewardDto FreeSpinSelectionReward { get; set; }
    }
}
