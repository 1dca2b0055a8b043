/*
 * Registers this slot's landing animation components in Autofac, building them from the icon and
 * main configs resolved from the container, each with one instance per lifetime scope.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Module
{
    public class Slot450LandingModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Union with an empty list only removes duplicates and keeps first occurrences in
            // order, so scatter icons 5, 5, 7 become 5, 7.
            builder.Register(c => new LandedIconComponent(c.Resolve<Slot450IconsConfig>().ScatterIcons.Union(new List<int>()).ToList(), "anim", new[] {"anticipation"}))
                .InstancePerLifetimeScope();

            // Needs at least one scatter icon, since only ScatterIcons[0] is passed and indexing
            // an empty collection fails; exposed as ILandingAnimator.
            builder.Register(c => new ParametricLandingAnimationComponent<ParametricLandingAnimator>(
                    new List<int>{c.Resolve<Slot450MainConfig>().ParamsConfig.RegularEngineIndex},
                    false, 3, new []{1,0,1,0,1},
                    new List<int>(){c.Resolve<Slot450IconsConfig>().ScatterIcons[0]}.ToArray()))
                .As<ILandingAnimator>()
                .InstancePerLifetimeScope();

            builder.RegisterType<CompositeLandingAnimatorComponent>()
                .InstancePerLifetimeScope();
        }

    }
}
