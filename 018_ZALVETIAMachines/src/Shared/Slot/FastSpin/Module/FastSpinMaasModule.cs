using Autofac;
using Slots.Common.FastSpin.Configuration;
using Slots.Common.RemoteResource.Assets;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Components;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Controllers;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;

namespace ZALVETIA.Machines.Shared.Slot.FastSpin.Module
{
    /// <summary>
    /// A MAAS machine's fast spin: whether its spins play fast, read from the slot's condition (the machines' own
    /// fast spin modules register it again under their condition's name after this); the player's choice and its
    /// condition, the footer's button (in the slot scene's "fastspin_holder", its highlight the button's "highlight"
    /// node: invented ids), its confirmation popup, its lazy assets, and the components that the builders add.
    /// </summary>
    public class FastSpinMaasModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<FastSpinConditionProvider>().As<ISlotFastSpinConditionProvider>().InstancePerLifetimeScope();
            builder.RegisterType<FastSpinConfigurationProvider>().As<IFastSpinConfigurationProvider>().InstancePerLifetimeScope();
            builder.RegisterType<FastSpinDataProvider>().InstancePerLifetimeScope();
            builder.RegisterType<FastSpinConditionRegistrar>().As<IConditionRegistrar>().InstancePerLifetimeScope();
            builder.RegisterType<RemoteLazyAssetsCommander>().As<IRemoteLazyAssetsCommander>().InstancePerLifetimeScope();
            builder.RegisterType<FastSpinButtonController>().InstancePerLifetimeScope();
            builder.RegisterType<FastSpinConfirmationController>().InstancePerLifetimeScope();
            builder.RegisterType<FastSpinConfirmationPopupController>().ExternallyOwned();
            builder.RegisterType<FastSpinHighlightController>().WithParameter(TypedParameter.From("highlight")).InstancePerLifetimeScope();
            builder.RegisterType<DefaultFastSpinButtonVisibilityComponent>().WithParameter(TypedParameter.From("fastspin_holder"))
                .InstancePerLifetimeScope();
            builder.RegisterType<DefaultFastSpinButtonAnimationComponent>().InstancePerLifetimeScope();
            builder.RegisterType<DefaultFastSpinSpinLogicComponent>().InstancePerLifetimeScope();
            builder.RegisterType<DefaultFastSpinIdlingComponent>().InstancePerLifetimeScope();
        }
    }
}
