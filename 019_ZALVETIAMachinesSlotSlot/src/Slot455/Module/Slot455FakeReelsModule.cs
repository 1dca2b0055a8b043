/*
 * Wires the Slot455 fake-reel services into Autofac, binding shared respin fake-reel
 * implementations to their interfaces per lifetime scope and reusing a Slot311 init-game update
 * component.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.FakeReels.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
using ZALVETIA.Machines.Slot.SlotCommon;

#nullable disable
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Module;

public class Slot455FakeReelsModule : global::Autofac.Module
{
  protected override void Load(ContainerBuilder builder)
  {
    // No lifetime is given, so Autofac's default applies and each resolve, as itself or as
    // IRespinsFakeReelsConfig, builds a new config.
    builder.RegisterType<Slot455RespinsFakeReelsConfig>().AsSelf().As<IRespinsFakeReelsConfig>();
    builder.RegisterType<DefaultRespinsFakeReelsProvider>().As<IFakeReelsProvider>().InstancePerLifetimeScope();
    builder.RegisterType<Slot311FakeReelsInitGameUpdateComponent>().InstancePerLifetimeScope();
    builder.RegisterType<DefaultConfigReelsPreparer>().As<IConfigReelsPreparer>().InstancePerLifetimeScope();
    builder.RegisterType<MultiEngineFakeReelsController>().As<IFakeReelsController>().InstancePerLifetimeScope();
  }
}
