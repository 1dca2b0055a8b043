using Slots.Common;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;

namespace ZALVETIA.Machines.Shared.OutOfcoins
{
    /// <summary>
    /// Opens the out-of-coins popup that the slot asks for (a spin or a feature the player's coins can't pay): the
    /// slot game hands it to its host, which releases the popup's awaiter when the popup closes.
    /// </summary>
    public class OutOfCoinsComponent : ListenerSlotComponent, IListener<OutOfCoinsPopup>
    {
        private IAbstractSlotGame _slotGame;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _slotGame = context.GameScene as IAbstractSlotGame;
        }

        public void Handle(OutOfCoinsPopup message)
        {
            if (_slotGame != null)
                _slotGame.ShowOutOfCoins(message.Awaiter);
            else
                message.Awaiter?.Release();
        }
    }
}
