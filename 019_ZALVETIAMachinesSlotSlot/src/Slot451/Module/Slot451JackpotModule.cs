namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module
{
    /// <summary>
    /// Module class for Slot451 jackpot components.
    /// </summary>
    public class Slot451JackpotModule : Autofac.Module
    {
    }
}
