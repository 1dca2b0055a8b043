using Autofac;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Slot.Slot369.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot369.FreeSpins.Counter;

namespace ZALVETIA.Machines.Slot.Slot.Slot405.Module
{
    /// <summary>
    /// 405's free spins: 369's total win in the footer and counter (its wind mill controller waits on 369's wind mill, which
    /// no file holds).
    /// </summary>
    public class Slot405FreeSpinsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SlotStateProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot369FreeSpinsTotalWinAnimationComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot369FreeSpinsCounterComponent>().InstancePerLifetimeScope();
        }
    }
}
