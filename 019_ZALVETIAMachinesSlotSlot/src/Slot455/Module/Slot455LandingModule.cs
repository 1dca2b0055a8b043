/*
 * Registers the Slot455 landing animation parts in an Autofac container, building each from the
 * icons config and, for the animators, also the main config. It registers one landed icon
 * component and two parametric landing animators, one for scatter icons and one for the bonus
 * icon, plus a composite animator type. Every registration gives one shared instance per lifetime
 * scope.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Module
{
    public class Slot455LandingModule : global::Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c =>
            {
                var config = c.Resolve<Slot455IconsConfig>();

                var iconsForAnim = new List<int>();

                // Union yields distinct values, so an icon in more than one source appears once;
                // for example scatter {10}, wild {10, 11} and bonus 12 give {10, 11, 12}.
                return new LandedIconComponent(
                    iconsForAnim.Union(config.ScatterIcons).Union(config.WildIcons).Union(
                        new List<int>() { config.BonusIcon }).ToList(),
                    "anim", new []{"anticipation"});
            }).InstancePerLifetimeScope();


            // Both animators are registered as ILandingAnimator, so resolving
            // IEnumerable<ILandingAnimator> yields both, while resolving a single ILandingAnimator
            // gives the one registered last, the bonus animator.
            builder
                .Register(c =>
                {
                    var mainConfig = c.Resolve<Slot455MainConfig>();
                    var config = c.Resolve<Slot455IconsConfig>();


                   // Limited to the regular engine index from the main config; the column array
                   // has one entry for each of the five columns, set to three each, and the icon
                   // array is the scatter icons.
                   return new ParametricLandingAnimationComponent<ParametricLandingAnimator>(
                        new List<int>() { mainConfig.ParamsConfig.RegularEngineIndex },
                        false,
                        numberOfSymbols: 1,
                        //                   1     2     3     4     5
                        numberOfSymbolsInColumns: new[] { 3, 3, 3, 3, 3 },
                        config.ScatterIcons.ToArray()
                    );
                }).As<ILandingAnimator>()
                .InstancePerLifetimeScope();

            builder
                .Register(c =>
                {
                    var mainConfig = c.Resolve<Slot455MainConfig>();
                    var config = c.Resolve<Slot455IconsConfig>();

                   // Same shape as the scatter animator, but the column array is zero except 1 for
                   // the third column, and the icon array holds only the bonus icon.
                   return new ParametricLandingAnimationComponent<ParametricLandingAnimator>(
                        new List<int>() { mainConfig.ParamsConfig.RegularEngineIndex },
                        false,
                        numberOfSymbols: 1,
                        //                   1     2     3     4     5
                        numberOfSymbolsInColumns: new[] { 0, 0, 1, 0, 0 },
                        new List<int>() { config.BonusIcon }.ToArray()
                    );
                }).As<ILandingAnimator>()
                .InstancePerLifetimeScope();


            // Registered only as its own type, not as ILandingAnimator, so it is not among the
            // collected animators above.
            builder.RegisterType<CompositeLandingAnimatorComponent>().InstancePerLifetimeScope();
        }
    }
}
