using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.SlotEventSenders
{
    /// <summary>
    /// The slot's free spins popups without the additional one: free spins won while free spins play (the spin
    /// before was already one of them) open no start popup of their own; the first start and the end do.
    /// </summary>
    public class NoAdditionalPopupEventSenderComponent : PopupEventSenderComponent
    {
        protected override void OnStartFreeSpinPopup(SpinResponse current, SpinResponse previous)
        {
            if ((previous?.CurrentFreeSpins ?? 0) > 0)
            {
                return;
            }

            base.OnStartFreeSpinPopup(current, previous);
        }
    }
}
