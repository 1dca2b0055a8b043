/*
 * Registers the slot builder classes with an Autofac container so that other components can
 * request them. Each type is registered as itself and not under an interface, so callers must ask
 * for the concrete builder class. Autofac calls Load once, when the module is passed to a
 * ContainerBuilder through RegisterModule, and that must happen before the container is built.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Factory.Components;

namespace ZALVETIA.Machines.Slot.BootstrapperModules
{
    /// <summary>
    /// Deriving from Autofac's Module groups these registrations so that one RegisterModule call
    /// adds all of them.
    /// </summary>
    public class SlotBuildersModule : Module
    {
        /// <summary>
        /// Only adds registrations to the builder and creates no builder instances; Autofac creates
        /// them later, when they are resolved.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // ExternallyOwned means the container and its lifetime scopes never dispose these
            // instances, so whoever resolves a builder is responsible for its cleanup. No lifetime
            // is set, so Autofac's default applies: every resolve creates a new builder.
            builder.RegisterType<Slot4Builder>().ExternallyOwned();
            builder.RegisterType<Slot42Builder>().ExternallyOwned();
            builder.RegisterType<Slot49Builder>().ExternallyOwned();
            builder.RegisterType<Slot55Builder>().ExternallyOwned();
            builder.RegisterType<Slot73Builder>().ExternallyOwned();
            builder.RegisterType<Slot74Builder>().ExternallyOwned();
            builder.RegisterType<Slot79Builder>().ExternallyOwned();
            builder.RegisterType<Slot83Builder>().ExternallyOwned();
            builder.RegisterType<Slot91Builder>().ExternallyOwned();
            builder.RegisterType<Slot99Builder>().ExternallyOwned();
            builder.RegisterType<Slot101Builder>().ExternallyOwned();
            builder.RegisterType<Slot105Builder>().ExternallyOwned();
            builder.RegisterType<Slot111Builder>().ExternallyOwned();
            builder.RegisterType<Slot112Builder>().ExternallyOwned();
            builder.RegisterType<Slot114Builder>().ExternallyOwned();
            builder.RegisterType<Slot118Builder>().ExternallyOwned();
            builder.RegisterType<Slot121Builder>().ExternallyOwned();
            builder.RegisterType<Slot124Builder>().ExternallyOwned();
            builder.RegisterType<Slot125Builder>().ExternallyOwned();
            builder.RegisterType<Slot134Builder>().ExternallyOwned();
            builder.RegisterType<Slot135Builder>().ExternallyOwned();
            builder.RegisterType<Slot137Builder>().ExternallyOwned();
            builder.RegisterType<Slot141Builder>().ExternallyOwned();
            builder.RegisterType<Slot143Builder>().ExternallyOwned();
            builder.RegisterType<Slot167Builder>().ExternallyOwned();
            builder.RegisterType<Slot175Builder>().ExternallyOwned();
            builder.RegisterType<Slot178Builder>().ExternallyOwned();
            builder.RegisterType<Slot179Builder>().ExternallyOwned();
            builder.RegisterType<Slot184Builder>().ExternallyOwned();
            builder.RegisterType<Slot189Builder>().ExternallyOwned();
            builder.RegisterType<Slot190Builder>().ExternallyOwned();
            builder.RegisterType<Slot203Builder>().ExternallyOwned();
            builder.RegisterType<Slot204Builder>().ExternallyOwned();
            builder.RegisterType<Slot205Builder>().ExternallyOwned();
            builder.RegisterType<Slot210Builder>().ExternallyOwned();
            builder.RegisterType<Slot211Builder>().ExternallyOwned();
            builder.RegisterType<Slot214Builder>().ExternallyOwned();
            builder.RegisterType<Slot221Builder>().ExternallyOwned();
            builder.RegisterType<Slot223Builder>().ExternallyOwned();
            builder.RegisterType<Slot231Builder>().ExternallyOwned();
            builder.RegisterType<Slot235Builder>().ExternallyOwned();
            builder.RegisterType<Slot236Builder>().ExternallyOwned();
            builder.RegisterType<Slot237Builder>().ExternallyOwned();
            builder.RegisterType<Slot240Builder>().ExternallyOwned();
            
            // These registrations follow the same pattern as those above: the concrete type,
            // externally owned, with the default lifetime.
            builder.RegisterType<Slot290Builder>().ExternallyOwned();
            builder.RegisterType<Slot311Builder>().ExternallyOwned();
            // A builder type that is not registered in this module or elsewhere makes Autofac
            // throw when that type is resolved.
            builder.RegisterType<Slot340Builder>().ExternallyOwned();
        }
    }
}
