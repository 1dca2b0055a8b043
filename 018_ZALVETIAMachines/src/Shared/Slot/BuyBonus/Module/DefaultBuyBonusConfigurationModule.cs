namespace ZALVETIA.Machines.Shared.Slot.BuyBonus.Module
{
    /// <summary>
    /// The buy bonus' default configuration, which the MAAS machines' modules register (424, 451; written from them): no
    /// buy bonus component of theirs takes anything of it (their builders add none), so it registers nothing.
    /// </summary>
    public class DefaultBuyBonusConfigurationModule : Autofac.Module
    {
    }
}
