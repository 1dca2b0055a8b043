/*
 * Bonus level response whose prize entries are Slot231BonusPrizeMessage objects.
 */
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame231
{
    public class Slot231BonusResponse : BonusLevelResponse<Slot231BonusPrizeMessage>
    {
    }
}
