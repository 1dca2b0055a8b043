using System.Collections.Generic;
using Autofac;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Multiplier;
using ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module
{
    /// <summary>
    /// The scatters' flight into the bowls (as 424's
    /// scatter module): the spin's scatter icons (the scatter config's), the engines they fly from, their flight and its
    /// execution with the free spins' multiplier, and the fly worker the regular spin's way to Idle runs.
    /// </summary>
    public class Slot451ScatModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Slot451ReelEngineProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451ScatIconsProvider>()
                .WithParameter((p, c) => p.ParameterType == typeof(IList<int>), (p, c) => c.Resolve<Slot451ScatterConfig>().ScatIcons)
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot451ScatAnimationController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451ScatController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451ScatExecutionController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451FreeSpinsMultiplierController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451FreeSpinsMultiplierProcessor>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451ScatFlyWorker>().Named<IWorker>("FlyActionWorker").InstancePerLifetimeScope();
        }
    }
}
