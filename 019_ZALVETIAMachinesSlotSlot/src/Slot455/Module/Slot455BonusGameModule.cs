/*
 * Registers the two Slot455 bonus game controllers as concrete types, with a new instance built
 * for every dependency instead of one shared instance.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Slot.Slot455.BonusGame.Controllers;

#nullable disable
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Module;

public class Slot455BonusGameModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder) => this.RegisterControllers(builder);

    private void RegisterControllers(ContainerBuilder builder)
    {
        builder.RegisterType<Slot455BonusMainController>()
            .InstancePerDependency();
        
        builder.RegisterType<Slot455GameController>()
            .InstancePerDependency();
    }
}
