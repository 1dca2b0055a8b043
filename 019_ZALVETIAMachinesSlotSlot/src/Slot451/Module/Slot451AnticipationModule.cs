/*
 * Registers the Slot451 anticipation pieces, each as one instance per lifetime scope: a component,
 * the Slot451 anticipation provider, a by-count calculator, a controller and a reel anticipator
 * factory. The controller and the factory both take their scatter icon list from
 * Slot451IconsConfig, so that config must be resolvable from the same container when either of
 * them is built.
 */
using System.Collections.Generic;
using Autofac;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using ZALVETIA.Machines.Slot.Slot.Slot451.Anticipation;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Features.Anticipator;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module
{
    /// <summary>
    /// Module class for Slot451 anticipation components.
    /// </summary>
    public class Slot451AnticipationModule : Autofac.Module
    {
        protected override void Load(
            ContainerBuilder builder
        )
        {
            #region Anticipation

            builder.RegisterType<AnticipationComponent>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot451AnticipationProvider>()
                .As<IAnticipationProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ByCountCalculator>()
                .As<IAnticipatorCalculator>()
                .InstancePerLifetimeScope();

            // The parameter is matched by type alone, so any constructor parameter of type
            // IList<int> receives ScatterIcons; a second IList<int> parameter added to the
            // constructor would get the same list.
            builder.RegisterType<AnticipationController>()
                .WithParameter(
                    (p,        _) => p.ParameterType == typeof(IList<int>),
                    (p,        c) => c.Resolve<Slot451IconsConfig>().ScatterIcons
                )
                .As<IAnticipationController>()
                .InstancePerLifetimeScope();

            // Uses the same type-only match as the controller above, so the factory also receives
            // ScatterIcons from the icons config.
            builder.RegisterType<Slot451AnticipatorFactory>()
                .WithParameter(
                    (p,        _) => p.ParameterType == typeof(IList<int>),
                    (p,        c) => c.Resolve<Slot451IconsConfig>().ScatterIcons
                )
                .As<IReelAnticipatorFactory>()
                .InstancePerLifetimeScope();

            #endregion
        }
    }
}
