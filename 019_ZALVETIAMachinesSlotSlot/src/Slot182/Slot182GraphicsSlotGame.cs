/*
 * Graphics slot game for Slot182 whose default component list holds only the Slot182 bet manager
 * component.
 */
using System.Collections.Generic;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot182.ChangeBet;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot182
{
    public class Slot182GraphicsSlotGame<T> : GraphicsSlotGame<T> where T : BaseReelsGame
    {
        public Slot182GraphicsSlotGame(GraphicsSlotGameParams slotGameParams) : base(slotGameParams)
        {
        }

        protected override IList<ISlotComponent> GetDefaultComponents()
        {
            return new List<ISlotComponent>
            {
                new Slot182BetManagerComponent(),
            };
        }
    }
}
