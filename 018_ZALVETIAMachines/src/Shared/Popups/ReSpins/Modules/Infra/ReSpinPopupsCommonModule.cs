using Autofac;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.End;

namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Modules.Infra
{
    /// <summary>
    /// The re-spins' popups' common part, which the structures' modules stand on: the end popup's data, the last
    /// spin's, where the machine registers no provider of its own after this module.
    /// </summary>
    public class ReSpinPopupsCommonModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DefaultEndReSpinsPopupDataProvider>().As<IEndReSpinsPopupDataProvider>().InstancePerLifetimeScope();
        }
    }
}
