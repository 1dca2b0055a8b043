/*
 * Registers the landing animation setup: a LandedIconComponent, three
 * ParametricLandingAnimationComponent instances exposed as ILandingAnimator, and a
 * CompositeLandingAnimatorComponent. Each parametric component gets a list of engine indexes, a
 * boolean flag, an integer, a five-element per-reel array and the icon ids it reacts to, all taken
 * from the scatter, icons and main configs at resolve time. Because three registrations share
 * ILandingAnimator, resolving a single ILandingAnimator gives the last one registered, and
 * resolving IEnumerable<ILandingAnimator> gives all three.
 */
using System.Linq;
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module
{
    /// <summary>
    /// Module class for landing animations configuration for Slot451.
    /// </summary>
    public class Slot451LandingModule : Autofac.Module
    {
        protected override void Load(
            Autofac.ContainerBuilder builder
        )
        {
            // Union, starting from an empty array, merges scatter icons and free spin symbols and
            // drops duplicates. For example, ScatIcons {10, 11} and FreeSpinSymbols {11, 12} give
            // {10, 11, 12}.
            builder.Register(c => new LandedIconComponent(
                                 new int[0]
                                     .Union(c.Resolve<Slot451ScatterConfig>().ScatIcons)
                                     .Union(c.Resolve<Slot451IconsConfig>().FreeSpinSymbols)
                                     .ToList(),
                                 "anim",
                                 new[] { "anticipation" }
                             ))
                   .InstancePerLifetimeScope();

            // Covers only the regular engine index and only the first free spin symbol; indexing
            // FreeSpinSymbols[0] throws if that list is empty when this resolves.
            builder.Register(c => new ParametricLandingAnimationComponent<ParametricLandingAnimator>(
                                 new[]
                                 {
                                     c.Resolve<Slot451MainConfig>().ParamsConfig.RegularEngineIndex,
                                 }.ToList(),
                                 true,
                                 3,
                                 new[] { 0, 1, 1, 2, 0 },
                                 new[] { c.Resolve<Slot451IconsConfig>().FreeSpinSymbols[0] }.ToArray()
                             ))
                   .As<ILandingAnimator>()
                   .InstancePerLifetimeScope();
            // Covers the regular engine plus engines 1 and 2. If RegularEngineIndex is itself 1 or
            // 2, the list holds that index twice, because nothing removes duplicates.
            builder.Register(c => new ParametricLandingAnimationComponent<ParametricLandingAnimator>(
                                 new[]
                                 {
                                     c.Resolve<Slot451MainConfig>().ParamsConfig.RegularEngineIndex,
                                     1,
                                     2,
                                 }.ToList(),
                                 true,
                                 0,
                                 new[] { 3, 3, 3, 3, 3 },
                                 c.Resolve<Slot451ScatterConfig>().ScatIcons.ToArray()
                             ))
                   .As<ILandingAnimator>()
                   .InstancePerLifetimeScope();
            // Takes its engine indexes from the second slot switcher, so SlotSwitchers needs at
            // least two entries, and ScatterIcons needs at least one.
            builder.Register(c => new ParametricLandingAnimationComponent<ParametricLandingAnimator>(
                                 c.Resolve<Slot451MainConfig>().SwitcherConfig.SlotSwitchers[1].EngineIndexes,
                                 false,
                                 0,
                                 new[] { 3, 3, 3, 3, 3 },
                                 new[] { c.Resolve<Slot451IconsConfig>().ScatterIcons[0] }.ToArray()
                             ))
                   .As<ILandingAnimator>()
                   .InstancePerLifetimeScope();

            builder.RegisterType<CompositeLandingAnimatorComponent>()
                   .InstancePerLifetimeScope();
        }
    }
}
