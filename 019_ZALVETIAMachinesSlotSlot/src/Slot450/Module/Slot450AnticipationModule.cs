/*
 * Registers the Slot450 anticipation services with Autofac, one instance each per lifetime scope.
 * The manual reel calculator takes its config from the resolved Slot450AnticipationConfig. The
 * anticipation controller and the reel anticipator factory both receive the scatter icon list from
 * Slot450IconsConfig.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Slot.Slot.Slot450.Anticipation;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Anticipator;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Module
{
    public class Slot450AnticipationModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AnticipationComponent>().InstancePerLifetimeScope();

            builder.RegisterType<Slot450AnticipationProvider>().As<IAnticipationProvider>().InstancePerLifetimeScope();

            // The calculator config has no registration of its own. It is read from the
            // anticipation config's ManualReelCalculatorConfig property the first time it is
            // needed in a scope.
            builder.Register(c => c.Resolve<Slot450AnticipationConfig>().ManualReelCalculatorConfig)
                .As<ManualReelCalculatorConfig>().InstancePerLifetimeScope();

            builder.RegisterType<ManualReelCalculator>().As<IAnticipatorCalculator>().InstancePerLifetimeScope();

            // The predicate matches any constructor parameter typed exactly IList<int>, so every
            // such parameter receives ScatterIcons.
            builder.RegisterType<AnticipationController>()
                .WithParameter((p, c) => p.ParameterType == typeof(System.Collections.Generic.IList<int>),
                    (p, c) => c.Resolve<Slot450IconsConfig>().ScatterIcons)
                .As<IAnticipationController>().InstancePerLifetimeScope();
            
            builder.RegisterType<Slot450AnticipatorFactory>()
                .WithParameter((p, c) => p.ParameterType == typeof(System.Collections.Generic.IList<int>),
                    (p, c) => c.Resolve<Slot450IconsConfig>().ScatterIcons)
                .As<IReelAnticipatorFactory>().InstancePerLifetimeScope();
        }
    }
}
