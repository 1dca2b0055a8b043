using Autofac;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Slot.Slot278;
using ZALVETIA.Machines.Slot.Slot.Slot279;

namespace ZALVETIA.Machines.Slot.BootstrapperModules
{
    /// <summary>
    /// Autofac module that adds every slot builder to the container. Each builder is registered as
    /// its own concrete type only, with no As&lt;&gt; call, so consumers must ask for the exact
    /// builder class. An interface or base type they share will not resolve through these
    /// registrations. Loading this module twice through RegisterModule runs Load twice and
    /// registers every builder twice.
    /// </summary>
    public class SlotBuildersModule : Module
    {
        /// <summary>
        /// Called by Autofac once each time the module is registered, before the container is
        /// built. Registrations added after Build are not seen by an already built container, so
        /// new builders must be added here and not later.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // No lifetime scope is given, so Autofac's default of instance per dependency applies
            // and every resolve creates a new builder. ExternallyOwned tells the container and its
            // lifetime scopes not to call Dispose on those instances, even when a builder
            // implements IDisposable. Whoever resolves a builder is therefore responsible for
            // disposing it. If ExternallyOwned is removed from a line, that builder becomes
            // disposed when its scope ends, and code that still holds it after that point may see
            // a disposed object. Resolving a builder type that has no line here throws
            // ComponentNotRegisteredException when it is resolved, not when the container is
            // built.
            builder.RegisterType<Slot3Builder>().ExternallyOwned();
            builder.RegisterType<Slot4Builder>().ExternallyOwned();
            builder.RegisterType<Slot14Builder>().ExternallyOwned();
            builder.RegisterType<Slot22Builder>().ExternallyOwned();
            builder.RegisterType<Slot29Builder>().ExternallyOwned();
            builder.RegisterType<Slot30Builder>().ExternallyOwned();
            builder.RegisterType<Slot38Builder>().ExternallyOwned();
            builder.RegisterType<Slot42Builder>().ExternallyOwned();
            builder.RegisterType<Slot49Builder>().ExternallyOwned();
            builder.RegisterType<Slot55Builder>().ExternallyOwned();
            builder.RegisterType<Slot57Builder>().ExternallyOwned();
            builder.RegisterType<Slot59Builder>().ExternallyOwned();
            builder.RegisterType<Slot61Builder>().ExternallyOwned();
            builder.RegisterType<Slot66Builder>().ExternallyOwned();
            builder.RegisterType<Slot73Builder>().ExternallyOwned();
            builder.RegisterType<Slot74Builder>().ExternallyOwned();
            builder.RegisterType<Slot77Builder>().ExternallyOwned();
            builder.RegisterType<Slot78Builder>().ExternallyOwned();
            builder.RegisterType<Slot79Builder>().ExternallyOwned();
            builder.RegisterType<Slot82Builder>().ExternallyOwned();
            builder.RegisterType<Slot83Builder>().ExternallyOwned();
            builder.RegisterType<Slot84Builder>().ExternallyOwned();
            builder.RegisterType<Slot87Builder>().ExternallyOwned();
            builder.RegisterType<Slot91Builder>().ExternallyOwned();
            builder.RegisterType<Slot99Builder>().ExternallyOwned();
            builder.RegisterType<Slot101Builder>().ExternallyOwned();
            builder.RegisterType<Slot105Builder>().ExternallyOwned();
            builder.RegisterType<Slot108Builder>().ExternallyOwned();
            builder.RegisterType<Slot109Builder>().ExternallyOwned();
            builder.RegisterType<Slot111Builder>().ExternallyOwned();
            builder.RegisterType<Slot112Builder>().ExternallyOwned();
            builder.RegisterType<Slot114Builder>().ExternallyOwned();
            builder.RegisterType<Slot116Builder>().ExternallyOwned();
            builder.RegisterType<Slot118Builder>().ExternallyOwned();
            builder.RegisterType<Slot119Builder>().ExternallyOwned();
            builder.RegisterType<Slot121Builder>().ExternallyOwned();
            builder.RegisterType<Slot124Builder>().ExternallyOwned();
            builder.RegisterType<Slot125Builder>().ExternallyOwned();
            builder.RegisterType<Slot126Builder>().ExternallyOwned();
            builder.RegisterType<Slot129Builder>().ExternallyOwned();
            builder.RegisterType<Slot134Builder>().ExternallyOwned();
            builder.RegisterType<Slot135Builder>().ExternallyOwned();
            builder.RegisterType<Slot136Builder>().ExternallyOwned();
            builder.RegisterType<Slot137Builder>().ExternallyOwned();
            builder.RegisterType<Slot138Builder>().ExternallyOwned();
            builder.RegisterType<Slot139Builder>().ExternallyOwned();
            builder.RegisterType<Slot140Builder>().ExternallyOwned();
            builder.RegisterType<Slot141Builder>().ExternallyOwned();
            builder.RegisterType<Slot143Builder>().ExternallyOwned();
            builder.RegisterType<Slot148Builder>().ExternallyOwned();
            builder.RegisterType<Slot149Builder>().ExternallyOwned();
            builder.RegisterType<Slot150Builder>().ExternallyOwned();
            builder.RegisterType<Slot152Builder>().ExternallyOwned();
            builder.RegisterType<Slot154Builder>().ExternallyOwned();
            builder.RegisterType<Slot155Builder>().ExternallyOwned();
            builder.RegisterType<Slot159Builder>().ExternallyOwned();
            builder.RegisterType<Slot161Builder>().ExternallyOwned();
            builder.RegisterType<Slot166Builder>().ExternallyOwned();
            builder.RegisterType<Slot167Builder>().ExternallyOwned();
            builder.RegisterType<Slot170Builder>().ExternallyOwned();
            builder.RegisterType<Slot171Builder>().ExternallyOwned();
            builder.RegisterType<Slot175Builder>().ExternallyOwned();
            builder.RegisterType<Slot176Builder>().ExternallyOwned();
            builder.RegisterType<Slot178Builder>().ExternallyOwned();
            builder.RegisterType<Slot179Builder>().ExternallyOwned();
            builder.RegisterType<Slot180Builder>().ExternallyOwned();
            builder.RegisterType<Slot181Builder>().ExternallyOwned();
            builder.RegisterType<Slot184Builder>().ExternallyOwned();
            builder.RegisterType<Slot185Builder>().ExternallyOwned();
            builder.RegisterType<Slot186Builder>().ExternallyOwned();
            builder.RegisterType<Slot188Builder>().ExternallyOwned();
            builder.RegisterType<Slot189Builder>().ExternallyOwned();
            builder.RegisterType<Slot190Builder>().ExternallyOwned();
            builder.RegisterType<Slot191Builder>().ExternallyOwned();
            builder.RegisterType<Slot195Builder>().ExternallyOwned();
            builder.RegisterType<Slot199Builder>().ExternallyOwned();
            builder.RegisterType<Slot202Builder>().ExternallyOwned();
            builder.RegisterType<Slot203Builder>().ExternallyOwned();
            builder.RegisterType<Slot204Builder>().ExternallyOwned();
            builder.RegisterType<Slot205Builder>().ExternallyOwned();
            builder.RegisterType<Slot210Builder>().ExternallyOwned();
            builder.RegisterType<Slot211Builder>().ExternallyOwned();
            builder.RegisterType<Slot214Builder>().ExternallyOwned();
            builder.RegisterType<Slot215Builder>().ExternallyOwned();
            builder.RegisterType<Slot217Builder>().ExternallyOwned();
            builder.RegisterType<Slot218Builder>().ExternallyOwned();
            builder.RegisterType<Slot219Builder>().ExternallyOwned();
            builder.RegisterType<Slot220Builder>().ExternallyOwned();
            builder.RegisterType<Slot221Builder>().ExternallyOwned();
            builder.RegisterType<Slot223Builder>().ExternallyOwned();
            builder.RegisterType<Slot226Builder>().ExternallyOwned();
            builder.RegisterType<Slot227Builder>().ExternallyOwned();
            builder.RegisterType<Slot231Builder>().ExternallyOwned();
            builder.RegisterType<Slot233Builder>().ExternallyOwned();
            builder.RegisterType<Slot234Builder>().ExternallyOwned();
            builder.RegisterType<Slot235Builder>().ExternallyOwned();
            builder.RegisterType<Slot236Builder>().ExternallyOwned();
            builder.RegisterType<Slot237Builder>().ExternallyOwned();
            builder.RegisterType<Slot238Builder>().ExternallyOwned();
            builder.RegisterType<Slot239Builder>().ExternallyOwned();
            builder.RegisterType<Slot240Builder>().ExternallyOwned();
            builder.RegisterType<Slot242Builder>().ExternallyOwned();
            builder.RegisterType<Slot244Builder>().ExternallyOwned();
            builder.RegisterType<Slot245Builder>().ExternallyOwned();
            builder.RegisterType<Slot246Builder>().ExternallyOwned();
            builder.RegisterType<Slot248Builder>().ExternallyOwned();
            builder.RegisterType<Slot249Builder>().ExternallyOwned();
            builder.RegisterType<Slot251Builder>().ExternallyOwned();
            builder.RegisterType<Slot252Builder>().ExternallyOwned();
            builder.RegisterType<Slot253Builder>().ExternallyOwned();
            builder.RegisterType<Slot254Builder>().ExternallyOwned();
            builder.RegisterType<Slot255Builder>().ExternallyOwned();
            builder.RegisterType<Slot256Builder>().ExternallyOwned();
            builder.RegisterType<Slot257Builder>().ExternallyOwned();
            builder.RegisterType<Slot261Builder>().ExternallyOwned();
            builder.RegisterType<Slot262Builder>().ExternallyOwned();
            builder.RegisterType<Slot263Builder>().ExternallyOwned();
            builder.RegisterType<Slot264Builder>().ExternallyOwned();
            builder.RegisterType<Slot265Builder>().ExternallyOwned();
            builder.RegisterType<Slot266Builder>().ExternallyOwned();
            builder.RegisterType<Slot267Builder>().ExternallyOwned();
            builder.RegisterType<Slot268Builder>().ExternallyOwned();
            builder.RegisterType<Slot269Builder>().ExternallyOwned();
            builder.RegisterType<Slot270Builder>().ExternallyOwned();
            builder.RegisterType<Slot271Builder>().ExternallyOwned();
            builder.RegisterType<Slot273Builder>().ExternallyOwned();
            builder.RegisterType<Slot274Builder>().ExternallyOwned();
            builder.RegisterType<Slot275Builder>().ExternallyOwned();
            
            // Every builder is a separate service type, so the position of a line has no effect on
            // which builder is resolved. Lines out of numeric order behave the same as sorted
            // ones. If the same type were registered twice, a single resolve would return the last
            // registration, and a request for IEnumerable of that type would return one instance
            // per line.
            builder.RegisterType<Slot276Builder>().ExternallyOwned();
            builder.RegisterType<Slot277Builder>().ExternallyOwned();
            // Slot278Builder and Slot279Builder are found through the Slot278 and Slot279
            // namespaces imported at the top of the file. Moving or renaming those namespaces
            // breaks compilation of this file, not resolution at runtime.
            builder.RegisterType<Slot278Builder>().ExternallyOwned();
            builder.RegisterType<Slot279Builder>().ExternallyOwned();
            builder.RegisterType<Slot280Builder>().ExternallyOwned();
            builder.RegisterType<Slot281Builder>().ExternallyOwned();
            builder.RegisterType<Slot282Builder>().ExternallyOwned();
            builder.RegisterType<Slot283Builder>().ExternallyOwned();
            builder.RegisterType<Slot284Builder>().ExternallyOwned();
            builder.RegisterType<Slot285Builder>().ExternallyOwned();
            builder.RegisterType<Slot286Builder>().ExternallyOwned();
            builder.RegisterType<Slot287Builder>().ExternallyOwned();
            builder.RegisterType<Slot288Builder>().ExternallyOwned();
            builder.RegisterType<Slot290Builder>().ExternallyOwned();
            builder.RegisterType<Slot291Builder>().ExternallyOwned();
            builder.RegisterType<Slot292Builder>().ExternallyOwned();
            builder.RegisterType<Slot293Builder>().ExternallyOwned();
            builder.RegisterType<Slot305Builder>().ExternallyOwned();
            builder.RegisterType<Slot306Builder>().ExternallyOwned();
            builder.RegisterType<Slot307Builder>().ExternallyOwned();
            builder.RegisterType<Slot308Builder>().ExternallyOwned();
            builder.RegisterType<Slot309Builder>().ExternallyOwned();
            builder.RegisterType<Slot310Builder>().ExternallyOwned();
            builder.RegisterType<Slot311Builder>().ExternallyOwned();
            builder.RegisterType<Slot313Builder>().ExternallyOwned();
            builder.RegisterType<Slot316Builder>().ExternallyOwned();
            builder.RegisterType<Slot315Builder>().ExternallyOwned();
            builder.RegisterType<Slot317Builder>().ExternallyOwned();
            builder.RegisterType<Slot318Builder>().ExternallyOwned();
            builder.RegisterType<Slot319Builder>().ExternallyOwned();
            builder.RegisterType<Slot320Builder>().ExternallyOwned();
            builder.RegisterType<Slot321Builder>().ExternallyOwned();
            builder.RegisterType<Slot322Builder>().ExternallyOwned();
            builder.RegisterType<Slot326Builder>().ExternallyOwned();
            builder.RegisterType<Slot330Builder>().ExternallyOwned();
            builder.RegisterType<Slot332Builder>().ExternallyOwned();
            builder.RegisterType<Slot333Builder>().ExternallyOwned();
            builder.RegisterType<Slot336Builder>().ExternallyOwned();
            builder.RegisterType<Slot337Builder>().ExternallyOwned();
            builder.RegisterType<Slot339Builder>().ExternallyOwned();
            builder.RegisterType<Slot340Builder>().ExternallyOwned();
            // Registered in the same way as the numbered builders, as its own concrete type,
            // created new on each resolve and disposed by the caller. Its position among the
            // numbered lines has no effect on how any builder is resolved.
            builder.RegisterType<VellaTixBuilder>().ExternallyOwned();
            builder.RegisterType<Slot341Builder>().ExternallyOwned();
            builder.RegisterType<Slot344Builder>().ExternallyOwned();
            builder.RegisterType<Slot343Builder>().ExternallyOwned();
            builder.RegisterType<Slot348Builder>().ExternallyOwned();
            builder.RegisterType<Slot353Builder>().ExternallyOwned();
            builder.RegisterType<Slot356Builder>().ExternallyOwned();
            builder.RegisterType<Slot358Builder>().ExternallyOwned();
            builder.RegisterType<Slot360Builder>().ExternallyOwned();
            builder.RegisterType<Slot362Builder>().ExternallyOwned();
            builder.RegisterType<Slot363Builder>().ExternallyOwned();
            builder.RegisterType<Slot364Builder>().ExternallyOwned();
            builder.RegisterType<Slot372Builder>().ExternallyOwned();
            builder.RegisterType<Slot373Builder>().ExternallyOwned();
            builder.RegisterType<Slot374Builder>().ExternallyOwned();
            builder.RegisterType<Slot375Builder>().ExternallyOwned();
            builder.RegisterType<Slot381Builder>().ExternallyOwned();
            builder.RegisterType<Slot382Builder>().ExternallyOwned();
            builder.RegisterType<Slot385Builder>().ExternallyOwned();
            builder.RegisterType<Slot398Builder>().ExternallyOwned();
            builder.RegisterType<Slot437Builder>().ExternallyOwned();
            // When a builder is added, its line goes in this method with ExternallyOwned to keep
            // the same ownership rule as the rest. A builder whose constructor needs a service
            // that no module registers still gets through registration. It fails with a
            // DependencyResolutionException only when that builder is resolved.
            builder.RegisterType<Slot441Builder>().ExternallyOwned();
        }
    }
}
