/*
 * Registers the award-zone pieces for this machine in Autofac: three detectors, each pairing a
 * config resolved by name with one spin type, the three named configs they resolve, an icon
 * visibility processor that is built eagerly, and the reel-engine helper and controller. Autofac
 * resolves registrations lazily, so it does not matter that the detectors are registered before
 * the configs they depend on. All the registrations are per lifetime scope, so everything inside
 * one scope shares the same instances.
 */
using System.Collections.Generic;
using Autofac;
using ZALVETIA.Machines.Shared.Slot.AwardZone;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Config;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Controller;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;
using ZALVETIA.Machines.Slot.Slot.Slot355;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.AwardZone;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.AwardZone.Icons;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Module;

public class Slot417AwardZoneModule : Shared.Slot.AwardZone.Module.AwardZoneModule
{
    protected override void Load(ContainerBuilder builder)
    {
        // The base registrations are added first. If the base module registers the same services,
        // Autofac's last-registration-wins rule makes a single resolution return the ones below.
        base.Load(builder);
        RegisterDetector(builder);
        RegisterConfigs(builder);
        RegisterIcons(builder);
        
        builder.RegisterType<Slot355ReelEngineHelper>().As<IReelEngineHelper>().InstancePerLifetimeScope();
        builder.RegisterType<Slot417AwardZoneController>().As<IAwardZoneController>().InstancePerLifetimeScope();
    }

    private void RegisterIcons(ContainerBuilder builder)
    {
        // AutoActivate makes Autofac build this processor when the container is built, even though
        // no consumer requests it.
        builder.RegisterType<Slot417AwardZoneIconsVisibilityProcessor>().InstancePerLifetimeScope().AutoActivate();
    }

    private void RegisterDetector(ContainerBuilder builder)
    {
        // All three detectors are registered as IAwardZoneDetector. Resolving an IEnumerable
        // yields all three, while a single resolution returns the last one (the respin detector).
        // Each name must exactly match a Named key in RegisterConfigs, or resolution throws.
        builder.Register(c => new AwardZoneDetector(c.ResolveNamed<IAwardZoneConfig>("BaseGameAwardZone"),
                SpinType.Regular))
            .As<IAwardZoneDetector>()
            .InstancePerLifetimeScope();

        builder.Register(c => new AwardZoneDetector(c.ResolveNamed<IAwardZoneConfig>("FreeSpinAwardZone"),
                SpinType.Bonus))
            .As<IAwardZoneDetector>()
            .InstancePerLifetimeScope();
        
        builder.Register(c => new Slot417RespinAwardZoneDetector(c.ResolveNamed<IAwardZoneConfig>("ReSpinAwardZone"),
                SpinType.Respin))
            .As<IAwardZoneDetector>()
            .InstancePerLifetimeScope();
    }

    private void RegisterConfigs(ContainerBuilder builder)
    {
        // All three configs share board size 5 and differ only in allowed sizes: base game 2–4,
        // free spins 3–5, respin 2–5.
        builder.Register(ctx => new AwardZoneConfig
            {
                BoardSize = 5,
                AllowedSizes = new List<int> { 2, 3, 4 }
            })
            .Named<IAwardZoneConfig>("BaseGameAwardZone")
            .InstancePerLifetimeScope();
        
        builder.Register(ctx => new AwardZoneConfig
            {
                BoardSize = 5,
                AllowedSizes = new List<int> { 3, 4, 5 }
            })
            .Named<IAwardZoneConfig>("FreeSpinAwardZone")
            .InstancePerLifetimeScope();
        
        builder.Register(ctx => new AwardZoneConfig
            {
                BoardSize = 5,
                AllowedSizes = new List<int> { 2, 3, 4, 5 }
            })
            .Named<IAwardZoneConfig>("ReSpinAwardZone")
            .InstancePerLifetimeScope();
    }
}
