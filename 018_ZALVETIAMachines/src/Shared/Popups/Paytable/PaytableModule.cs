using Autofac;

namespace ZALVETIA.Machines.Shared.Popups.Paytable
{
    /// <summary>The paytable as the machines' modules load it: its component and the popup's controller, made for each opening.</summary>
    public class PaytableModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PaytablePopupComponent>().InstancePerLifetimeScope();
            builder.RegisterType<PaytablePopupController>().ExternallyOwned();
        }
    }
}
