/*
 * Reports FiresMatch as the external bonus game type for every bonus room. The bonusRoom argument
 * is ignored.
 */
using ZALVETIA.Machines.Shared.Slot.ReelNetAPI.Modifiers;

namespace ZALVETIA.Machines.Slot.Slot.Slot343.ResponseProvider
{
    public class Slot343BonusGameTypeProvider : ISlotBonusGameTypeProvider
    {
        public Slots.Common.ExternalBonus.ExternalBonusGameType GetBonusGameType(int bonusRoom)
        {
            return Slots.Common.ExternalBonus.ExternalBonusGameType.FiresMatch;
        }
    }
}
