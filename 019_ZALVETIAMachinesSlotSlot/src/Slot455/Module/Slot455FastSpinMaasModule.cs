/*
 * Adds the shared fast-spin module and registers a condition provider for each lifetime scope,
 * with its string constructor parameter fixed to "IsFastSpinEnabled".
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Module;

#nullable disable
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Module;

public class Slot455FastSpinMaasModule : global::Autofac.Module
{
  protected override void Load(ContainerBuilder builder)
  {
    builder.RegisterModule<FastSpinMaasModule>();
    builder.RegisterType<FastSpinConditionProvider>().WithParameter(TypedParameter.From<string>("IsFastSpinEnabled")).As<ISlotFastSpinConditionProvider>().InstancePerLifetimeScope();
  }
}
