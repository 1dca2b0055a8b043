using Autofac;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Config;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Controller;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Factory;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Module
{
    /// <summary>
    /// The award zone's parts a machine's module builds on: its controller, the zone's data, the detectors by their
    /// spins, the node's states and its place in the scene (a machine registers its detectors and configs).
    /// </summary>
    public class AwardZoneModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AwardZoneController>().As<IAwardZoneController>().InstancePerLifetimeScope();
            builder.RegisterType<AwardZoneDataProvider>().InstancePerLifetimeScope();
            builder.RegisterType<AwardZoneDetectorFactory>().As<IAwardZoneDetectorFactory>().InstancePerLifetimeScope();
            builder.RegisterType<AwardZoneAnimationsProvider>().As<IAwardZoneAnimationsProvider>().InstancePerLifetimeScope();
            builder.RegisterType<AwardZoneStructureConfig>().As<IAwardZoneStructureConfig>().InstancePerLifetimeScope();
        }
    }
}
