/*
 * Registers the Slot424 anticipation services in an Autofac container, each with one instance per
 * lifetime scope, and exposes most of them through the shared anticipation interfaces. The
 * controller and the reel-anticipator factory both take the free-spin symbol list from
 * Slot424IconsConfig for their IList<int> constructor parameter.
 */
using System.Collections.Generic;
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Slot.Slot.Slot424.Anticipation;
using ZALVETIA.Machines.Slot.Slot.Slot424.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot424.Features.Anticipator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using As = Autofac.Module;


namespace ZALVETIA.Machines.Slot.Slot.Slot424.Module
{
    public class Slot424AnticipationModule : As
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Registered only as its concrete type, so it can be resolved as AnticipationComponent
            // but not through an interface.
            builder.RegisterType<AnticipationComponent>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot424AnticipationProvider>()
                .As<IAnticipationProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ByCountCalculator>()
                .As<IAnticipatorCalculator>()
                .InstancePerLifetimeScope();
            
            // The ResolvedParameter fills every constructor parameter typed IList<int> by
            // resolving Slot424IconsConfig at construction time, so that config must be registered
            // in the same container.
            builder.RegisterType<AnticipationController>()
                .WithParameter(
                    new ResolvedParameter(
                        (p, c) => p.ParameterType == typeof(IList<int>),
                        (p, c) => c.Resolve<Slot424IconsConfig>().FreeSpinSymbols))
                .As<IAnticipationController>().InstancePerLifetimeScope();

            builder.RegisterType<Slot424AnticipatorFactory>()
                .WithParameter(
                    new ResolvedParameter(
                        (p, c) => p.ParameterType == typeof(IList<int>),
                        (p, c) => c.Resolve<Slot424IconsConfig>().FreeSpinSymbols))
                .As<IReelAnticipatorFactory>()
                .InstancePerLifetimeScope();
        }
    }
}
