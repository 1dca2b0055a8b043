using Autofac;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Shared.Slot.Components.MiniGame.Module
{
    /// <summary>
    /// The mini game's shared registrations, which a machine's mini game module loads before its own (as 451's
    /// module does): the mini game's state, to and from which the machine's module binds its mini game's workers. What its
    /// mini game's classes take beyond their own (the open popup manager, the win line factory, the response providers)
    /// every MAAS machine already has.
    /// </summary>
    public class CommonMiniGameModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<MiniGameStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
        }
    }
}
