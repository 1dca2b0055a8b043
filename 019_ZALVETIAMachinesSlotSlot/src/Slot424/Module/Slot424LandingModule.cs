/*
 * Registers the slot's landing animation: one LandedIconComponent built from the scatter,
 * free-spin and wild icon ids, two Slot424LandingAnimationComponent instances and a composite
 * animator. The two components share the same fast-spin provider type and reel id list and differ
 * in one integer, a five-entry array and their icon set. Both are exposed as ILandingAnimator and
 * ISlot424LandingAnimator, so resolving either as a collection yields both.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot424.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot424.Landing;
using ZALVETIA.Machines.Slot.Slot.Slot424.Module;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Modules;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.DynamicReelEngines;
using Evtero.Scene.V3;
using System.Collections.Generic;
using System.Linq;
using Configs = ZALVETIA.Machines.Slot.Slot.Slot424.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Module
{
    public class Slot424LandingModule : Autofac.Module
    {
        protected override void Load(Autofac.ContainerBuilder builder)
        {
            // Landing Animators

            // Commons
            builder.Register(c => new LandedIconComponent(new List<int>().Union(c.Resolve<Slot424IconsConfig>().ScatterIcons).Union(c.Resolve<Slot424IconsConfig>().FreeSpinSymbols.Union(c.Resolve<Slot424IconsConfig>().WildIcons)).ToList(), "anim", new[] { "anticipation" })).InstancePerLifetimeScope();

            // First Component
            builder.Register(c => new Slot424LandingAnimationComponent(
                c.Resolve<ISlotFastSpinConditionProvider>(),
                c.Resolve<DynamicReelEnginesConfigController>().DynamicReelEngineIndexByReelId.Keys.ToList(),
                false,
                3,
                new[] { 1, 1, 1, 1, 1 },
                c.Resolve<Slot424IconsConfig>().FreeSpinSymbols.ToArray()))
                .As<ILandingAnimator>()
                .As<ISlot424LandingAnimator>()
                .InstancePerLifetimeScope();

            // Second Component
            builder.Register(c => new Slot424LandingAnimationComponent(
                c.Resolve<ISlotFastSpinConditionProvider>(),
                c.Resolve<DynamicReelEnginesConfigController>().DynamicReelEngineIndexByReelId.Keys.ToList(),
                false,
                0,
                new[] { 6, 6, 6, 6, 6 },
                c.Resolve<Slot424IconsConfig>().ScatterIcons.ToArray()))
                .As<ILandingAnimator>()
                .As<ISlot424LandingAnimator>()
                .InstancePerLifetimeScope();

            // Composite Component
            builder.RegisterType<CompositeLandingAnimatorComponent>().InstancePerLifetimeScope();
        }
    }
}
