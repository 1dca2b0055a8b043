/*
 * Registers the shared slot components with an Autofac container. Almost every component lives per
 * lifetime scope, so each scope gets one instance, shared by everything resolved in it and
 * disposed with it. The config manager is instead one instance for the whole container. The
 * something-went-wrong popup controller gets Autofac's default lifetime, a new instance on each
 * resolve, and the container never disposes it.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.BootstrapperModules
{
    /// <summary>
    /// Загрузчик сборных компонентов игры
    /// </summary>
    public class CommonComponentsBuilderModule : Module
    {
        /// <summary>
        /// Загрузка
        /// </summary>
        /// <param name="builder">Менеджер загрузки</param>
        protected override void Load(ContainerBuilder builder)
        {
            // These components are registered as themselves only, so consumers must ask for the
            // concrete types.
            builder.RegisterType<FooterComponent>().InstancePerLifetimeScope();
            builder.RegisterType<IconRenderObjectComponent>().InstancePerLifetimeScope();
            builder.RegisterType<AnimRenderObjectComponent>().InstancePerLifetimeScope();
            builder.RegisterType<LineRendererComponent>().InstancePerLifetimeScope();
            builder.RegisterType<BaseGameLogicComponent>().InstancePerLifetimeScope();
            builder.RegisterType<IconEnumeratorComponent>().InstancePerLifetimeScope();
            builder.RegisterType<SpinSoundModelsComponent>().InstancePerLifetimeScope();
            builder.RegisterType<AnticipatorsActivatorComponent>().InstancePerLifetimeScope();
            builder.RegisterType<DefaultIconModelComponent>().InstancePerLifetimeScope();
            // Exposed only as ReelEngineComponentBase, so resolving
            // ReelEngineComponent<ReelEngine> directly fails; the generic argument fixes the
            // engine type to ReelEngine.
            builder.RegisterType<ReelEngineComponent<ReelEngine>>().As<ReelEngineComponentBase>().InstancePerLifetimeScope();
            builder.RegisterType<SlotCenteringComponent>().InstancePerLifetimeScope();
            // Built by a delegate once per scope, passing the fixed vector (0, 28) to the
            // constructor instead of letting the container pick its arguments.
            builder.Register(c => new ScaleComponent(new Vector2D(0, 28))).InstancePerLifetimeScope();
            builder.RegisterType<MegaWinComponent>().InstancePerLifetimeScope();
            builder.RegisterType<BigWinComponent>().InstancePerLifetimeScope();
            builder.RegisterType<RateUsComponent>().InstancePerLifetimeScope();
            builder.RegisterType<LevelUpComponent>().InstancePerLifetimeScope();
            builder.RegisterType<FreeDoubleXpComponent>().InstancePerLifetimeScope();
            builder.RegisterType<BaseActionPlanBuilderComponent>().InstancePerLifetimeScope();
            builder.RegisterType<LineCountComponent>().InstancePerLifetimeScope();
            builder.RegisterType<StartBonusComponent>().InstancePerLifetimeScope();
            builder.RegisterType<ReelsTouchAreaComponent>().InstancePerLifetimeScope();
            builder.RegisterType<SpinGameLogicComponentListener>().InstancePerLifetimeScope();
            builder.RegisterType<CommonWildActivatorComponent>().InstancePerLifetimeScope();
            // Consumers must ask for IProviderFactory (the reels engine's or the core's); the concrete NetAPIProviderFactory type is
            // not exposed by this registration.
            builder.RegisterType<NetAPIProviderFactory>().As<IProviderFactory>().As<ZALVETIA.Machines.Core.ReelNetAPI.IProviderFactory>().InstancePerLifetimeScope();
            // Resolvable only through IProviderRegistrar.
            builder.RegisterType<CommonProviderRegistrar>().As<IProviderRegistrar>().InstancePerLifetimeScope();
            // The machines' custom configs (their builders and modules load them for a machine's id).
            builder.RegisterType<ZALVETIA.Machines.VideoSlot.VideoSlot.ReelsEngineConfigManager>().As<ISlotConfigManager>().SingleInstance();
            // The machines' popups, opened by their flows' workers and controllers.
            builder.RegisterType<ZALVETIA.Machines.Shared.Popups.MachineOpenPopupManager>().As<ZALVETIA.Machines.Shared.Popups.IMachineOpenPopupManager>().InstancePerLifetimeScope();
            // (the one that tells a spin's play went wrong: 409's, 417's, 424's and 450's flows open it)
            builder.RegisterType<ZALVETIA.Machines.Shared.Popups.SomethingWentWrong.SlotSomethingWentWrongPopupController>().ExternallyOwned();
        }
    }
}
