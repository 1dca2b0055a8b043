using Autofac;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot384.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot424.Module;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Modules
{
    /// <summary>
    /// Slot311's game module (written from its builder and its own modules): no file holds this machine's server API,
    /// params, state machine or workers, so the module is 424's (as 384's and 401's are), with 311's config sections
    /// and its fake reels (the spin config's strips, mystery icons shown as one icon, turned as 384's are). Its free
    /// spins' condition holds on answered spins only (384's registrar), as its fake reels ask for it when the game loads.
    /// </summary>
    public class Slot311BuilderModule : Slot424MaasBuilderModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterModule<Slot311ConfigModule>();
            builder.RegisterModule<Slot311FakeReelsModule>();
            builder.RegisterType<Slot384ConditionRegistrar>().As<IConditionRegistrar>().InstancePerLifetimeScope();
        }
    }
}
