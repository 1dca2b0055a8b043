using Autofac;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.BootstrapperModules
{
    /// <summary>
    /// Wiring for machine 42: the game state machine's set and the free spins' own background sound its builder adds
    /// (the sounds scene's reels_spin_0, as 117, 144 and 177 name theirs).
    /// </summary>
    public class Slot42BuilderModule : DynamicGameStateMachineBuilderModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.Register(c => new AlternativeFreeSpinsBgSoundComponent("reels_spin_0")).InstancePerLifetimeScope();
        }
    }
}
