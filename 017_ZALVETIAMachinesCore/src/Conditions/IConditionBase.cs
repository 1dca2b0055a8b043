namespace ZALVETIA.Machines.Core.Conditions
{
    /// <summary>
    /// Any condition, whatever it is checked against; the condition provider keeps them by key.
    /// </summary>
    public interface IConditionBase
    {
    }
}
