/*
 * Plain settable cart settings filled from the "CartsConfig" section by the main config's Load.
 * Unset integers stay 0 and the container id stays null.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Configs
{
    public class Slot421CartsConfig
    {
        public string BeltPrizesContainerId { get; set; }
        public int QueueSize { get; set; }
        public int InitialCartsCount { get; set; }
        public int IndexOffset { get; set; }
        public int TravelDuration { get; set; }
        public int LongTravelDuration { get; set; }
        public int Delay { get; set; }
        public int FallingPositionOffset { get; set; }
        public int CartInTunnelIndex { get; set; }
    }
}
