namespace ZALVETIA.Machines.Shared.Slot.Common
{
    /// <summary>What every condition is (with any number of arguments), so that they can be held and provided together.</summary>
    public interface IConditionBase
    {
    }
}
