using Autofac;
using ZALVETIA.Machines.Shared.Slot.BuyBonus.Button;

namespace ZALVETIA.Machines.Shared.Slot.BuyBonus.Module
{
    /// <summary>
    /// The buy bonus' default configuration, which the MAAS machines' modules register (424, 451):
    /// the holder of the machine's buy bonus feature, which its builder's buy bonus components set, and the button's
    /// visibility, which its listeners and 376's progress hide and show.
    /// </summary>
    public class DefaultBuyBonusConfigurationModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SlotBuyBonusFeatureTypeHolder>().InstancePerLifetimeScope();
            builder.RegisterType<BuyBonusButtonVisibilityController>().As<IBuyBonusButtonVisibilityController>().InstancePerLifetimeScope();
            builder.RegisterGeneric(typeof(ShowBuyBonusButtonListenerComponent<>)).InstancePerLifetimeScope();
            builder.RegisterGeneric(typeof(HideBuyBonusButtonListenerComponent<>)).InstancePerLifetimeScope();
        }
    }
}
