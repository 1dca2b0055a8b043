using Slots.Common.ExternalBonus;

namespace ZALVETIA.Machines.Shared.Slot.ReelNetAPI.Modifiers
{
    /// <summary>
    /// The external bonus game a machine plays for the bonus room its answer names.
    /// </summary>
    public interface ISlotBonusGameTypeProvider
    {
        ExternalBonusGameType GetBonusGameType(int bonusRoom);
    }
}
