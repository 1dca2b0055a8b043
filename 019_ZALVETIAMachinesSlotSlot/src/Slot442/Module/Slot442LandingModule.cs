/*
 * Registers with Autofac the Slot442 landing animators: one landed-icon component covering five
 * icon sets, three ILandingAnimator components tied to engine indexes and icon subsets, and a
 * composite animator. Each lambda reads Slot442IconsConfig or Slot442MainConfig from the
 * container, so both must be registered. Each instance is shared once per lifetime scope.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Module
{
    #region Usings

    using Autofac;
    using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
    using ZALVETIA.Machines.Slot.Components.LandingAnimator;
    using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
    using System.Linq;

    #endregion

    /// <summary>
    ///     Slot442 landing module.
    /// </summary>
    public class Slot442LandingModule : Module
    {
        /// <summary>
        ///     Load.
        /// </summary>
        /// <param name="builder">Builder.</param>
        protected override void Load(ContainerBuilder builder)
        {
            // LANDED AND WILD ICONS ANIMATOR
            builder.Register(c =>
            {
                 // Flattens five icon sets into one list; Distinct drops an icon found in several
                 // sets, so scatter {S} plus wild {W, S} yields {S, W}.
                 var icons = new[]
                 {
                        c.Resolve<Slot442IconsConfig>().ScatterIcons,
                        c.Resolve<Slot442IconsConfig>().WildIcons,
                        c.Resolve<Slot442IconsConfig>().CreditIcons,
                        c.Resolve<Slot442IconsConfig>().UpgradeIcons,
                        c.Resolve<Slot442IconsConfig>().RespinPlusIcons
                 }
                 .SelectMany(i => i)
                 .Distinct()
                 .ToList();

                 return new LandedIconComponent(icons, "anim", new[] { "anticipation" });
             }
             ).InstancePerLifetimeScope();

            // ANTICIPATION ANIMATOR
            builder.Register(c => new ParametricLandingAnimationComponent<ParametricLandingAnimator>(
                new[] { c.Resolve<Slot442MainConfig>().ParamsConfig.RegularEngineIndex },
             false,
                        0,
                        new[] { 0, 5, 5, 5, 5, 0 },
                        c.Resolve<Slot442IconsConfig>().ScatterIcons.ToArray()))
                .As<ILandingAnimator>()
                .InstancePerLifetimeScope();

            // Same shape as the scatter animator above but for wild icons, with six values of 5
            // where the scatter version has 0 at both ends.
            builder.Register(c => new ParametricLandingAnimationComponent<ParametricLandingAnimator>(
                            new[] { c.Resolve<Slot442MainConfig>().ParamsConfig.RegularEngineIndex },
                       false,
                        0,
                        new[] { 5, 5, 5, 5, 5, 5 },
                        c.Resolve<Slot442IconsConfig>().WildIcons.ToArray()))
                .As<ILandingAnimator>()
                .InstancePerLifetimeScope();

            // Takes engine indexes from the first switcher whose GameMode equals ReSpinMode; First
            // throws InvalidOperationException if none matches, failing the resolve. Union merges
            // the three icon sets without duplicates.
            builder.Register(c => new ParametricLandingAnimationComponent<ParametricLandingAnimator>(
             c.Resolve<Slot442MainConfig>().SwitcherConfig.SlotSwitchers
             .First(x => x.GameMode == c.Resolve<Slot442MainConfig>().SwitcherConfig.ReSpinMode).EngineIndexes,
             false,
                        0,
                        new[] { 5, 5, 5, 5, 5, 5 },
                        (c.Resolve<Slot442IconsConfig>().CreditIcons.Union(c.Resolve<Slot442IconsConfig>().UpgradeIcons).Union(
                        c.Resolve<Slot442IconsConfig>().RespinPlusIcons)).ToArray()))
                .As<ILandingAnimator>()
                .InstancePerLifetimeScope();

            // Registered as its own concrete type, while the three animators above are exposed
            // only as ILandingAnimator.
            builder.RegisterType<CompositeLandingAnimatorComponent>()
                .InstancePerLifetimeScope();
        }
    }
}
