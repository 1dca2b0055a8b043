using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot
{
    /// <summary>
    /// The spin a slot's promo component is told of through CommunicationComponentsManager.
    /// </summary>
    public class PromoSlotComponentMessage
    {
        public PromoSlotComponentMessage(SpinResponse response)
        {
            Response = response;
        }

        public SpinResponse Response { get; }
    }
}
