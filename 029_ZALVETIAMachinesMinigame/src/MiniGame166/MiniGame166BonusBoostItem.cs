using ZALVETIA.Machines.Slot.SlotCommon.Slot166;

namespace ZALVETIA.Machines.Minigame.MiniGame166
{
    /// <summary>A boost the progressive bonus's pick revealed: the item picked, the boost's type and value, and the state its item shows.</summary>
    public class MiniGame166BonusBoostItem
    {
        public int Index { get; }

        public string BoostType { get; }

        public double BoostValue { get; }

        public string State => Slot166BoostsHelper.GetBoostId(BoostType, BoostValue);

        public MiniGame166BonusBoostItem(int index, string boostType, double boostValue)
        {
            Index = index;
            BoostType = boostType;
            BoostValue = boostValue;
        }
    }
}
