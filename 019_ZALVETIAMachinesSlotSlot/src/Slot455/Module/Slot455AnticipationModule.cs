/*
 * Registers the Slot455 anticipation services in Autofac, each shared within one lifetime scope,
 * so everything resolved in the same scope gets the same instance. The controller and the reel
 * anticipator factory both take the scatter icon list from Slot455IconsConfig for their IList<int>
 * constructor parameter.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using ZALVETIA.Machines.Slot.Slot.Slot455.Anticipation;
using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Anticipator;
using System.Collections.Generic;

#nullable disable
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Module;

public class Slot455AnticipationModule : global::Autofac.Module
{
  protected override void Load(ContainerBuilder builder)
  {
    builder.RegisterType<AnticipationComponent>().InstancePerLifetimeScope();
    builder.RegisterType<Slot455AnticipationProvider>().As<IAnticipationProvider>().InstancePerLifetimeScope();
    builder.RegisterType<ByCountCalculator>().As<IAnticipatorCalculator>().InstancePerLifetimeScope();
    // The ResolvedParameter matches any constructor parameter typed IList<int>, so a second such
    // parameter would also receive the scatter icons.
    builder.RegisterType<AnticipationController>().WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof (IList<int>), (p, c) => c.Resolve<Slot455IconsConfig>().ScatterIcons)).As<IAnticipationController>().InstancePerLifetimeScope();
    builder.RegisterType<Slot455AnticipatorFactory>().WithParameter(new ResolvedParameter((p, c) => p.ParameterType == typeof (IList<int>), (p, c) => c.Resolve<Slot455IconsConfig>().ScatterIcons)).As<IReelAnticipatorFactory>().InstancePerLifetimeScope();
  }
}
