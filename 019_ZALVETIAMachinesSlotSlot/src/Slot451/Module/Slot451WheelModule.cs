using Autofac;
using ZALVETIA.Machines.Slot.Slot.Slot451.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot451.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module
{
    /// <summary>
    /// The jackpot wheel of the Red free spins: its
    /// sectors' config, the answers' jackpot icons, the wheel's processor and the jackpots it shows, and the wheel's
    /// popup controller, which the open popup manager makes with the win for each wheel (so the container owns none).
    /// </summary>
    public class Slot451WheelModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Slot451WheelConfig>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451WheelDataProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451JackpotController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451WheelProcessor>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451WheelController>().ExternallyOwned();
        }
    }
}
