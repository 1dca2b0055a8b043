using Autofac;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.SlotEventSenders;

namespace ZALVETIA.Machines.Shared.BootstrapperModules
{
    /// <summary>
    /// The components of a machine played on the game state machine, for the container-built builders: the
    /// common set, with the state machine in place of the base game logic, auto spins heard from the footer,
    /// the spin animations, the slot's start animation, the footer's sounds and events, the footer as the workers drive it, its states' workers and its win amount, the free spins' start and end, the slot's scene, its state and stage, and its win lines.
    /// </summary>
    public class DynamicGameStateMachineBuilderModule : CommonComponentsBuilderModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // A plain slot's parameters unless the machine's module registers its own.
            builder.Register(c => new DefaultGraphicsSlotParams()).As<IGraphicsSlotParams>().InstancePerLifetimeScope();
            builder.Register(c => new CommonWildActivatorComponent(5, c.Resolve<IGraphicsSlotParams>().WildIcons, 2))
                .InstancePerLifetimeScope();
            builder.RegisterType<NewGameStateMachineComponent>().InstancePerLifetimeScope();
            builder.Register(c => new AutoSpinGameLogicComponentListener(c.Resolve<FooterComponent>()))
                .As<SpinGameLogicComponentListener>().InstancePerLifetimeScope();
            builder.Register(c => new StartSlotStateMachineAnimationComponent()).InstancePerLifetimeScope();
            builder.RegisterType<FooterSoundComponent>().InstancePerLifetimeScope();
            builder.RegisterType<FooterEventSenderComponent>().InstancePerLifetimeScope();
            builder.RegisterType<ZALVETIA.Machines.Shared.Slot.SlotControllerBaseInfra.ControllerBaseLauncherComponent>().InstancePerLifetimeScope();
            builder.RegisterType<ReelEngineDecoratorComponent>().AsSelf().As<ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.IReelEngine>().As<ZALVETIA.Machines.Core.IReelEngine>().InstancePerLifetimeScope();
            // The free spins' total win on the footer, as the machines' footers, total win components and workers take it.
            builder.RegisterType<Slot.Footer.FooterFreeSpinsTotalWinController>().As<Slot.Footer.IFooterFreeSpinsTotalWinController>()
                .As<IFooterWithTotalWin>().InstancePerLifetimeScope();
            builder.RegisterType<PopupEventSenderComponent>().InstancePerLifetimeScope();
            // The reels' touch area the machine's module registers (a machine's own as it) gives the cheat area.
            builder.Register(c => c.Resolve<ReelsTouchAreaComponent>()).As<ITouchAreaProvider>().InstancePerLifetimeScope();
            // The footer as the workers drive it, and its states by the names the MAAS machines' modules resolve them by.
            builder.RegisterType<SpinStopFooterDecoratorComponent>().AsSelf().As<ISpinStopFooter>().InstancePerLifetimeScope();
            builder.RegisterType<Slot.Footer.Worker.FooterToBusySpinWorker>().Named<IWorker>("Footer_UpdateState_ToBusySpin")
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot.Footer.Worker.FooterToBusyStopWorker>().Named<IWorker>("Footer_UpdateState_ToBusyStop")
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot.Footer.Worker.FooterToIdleSpinWorker>().Named<IWorker>("Footer_UpdateState_ToIdleSpin")
                .InstancePerLifetimeScope();
            // The footer's win amount as the workers set and count it (a machine's module may register its own form).
            builder.RegisterType<Slot.Footer.WinAmount.FooterWinAmountController>().AsSelf().As<Slot.Footer.WinAmount.IFooterWinAmountController>()
                .As<Slot.Footer.WinAmount.IFooterWinAmountCalculatorController>().InstancePerLifetimeScope();
            builder.RegisterType<SlotSceneProviderDecoratorComponent>().AsSelf().As<ISlotSceneProvider>().InstancePerLifetimeScope();
            builder.RegisterType<SlotStateProviderDecoratorComponent>().AsSelf().As<ZALVETIA.Machines.Slot.Common.Infra.ISlotStateProvider>()
                .InstancePerLifetimeScope();
            // The machine's stage: the host's plugin screen that shows it, cancelled as the machine's scope ends.
            builder.Register(c => new Slots.Common.StagesBase.MachineStageHolder(c.ResolveOptional<ZALVETIA.Common.UserInterface.Plugin.PluginScreen>()))
                .As<Slots.Common.StagesBase.IStageHolder>().InstancePerLifetimeScope();
            // The reels' sounds of regular spins and of free spins, by the names the machines' modules resolve them by.
            builder.Register(c => new SceneReelSoundModel(c.Resolve<ISlotSceneProvider>(), string.Empty))
                .Named<Core.Sounds.IReelSoundModel>("RegularSounds").InstancePerLifetimeScope();
            builder.Register(c => new SceneReelSoundModel(c.Resolve<ISlotSceneProvider>(), SpinSoundModelsComponent.FreeSpinPrefix))
                .Named<Core.Sounds.IReelSoundModel>("FreeSpinsSounds").InstancePerLifetimeScope();
            builder.RegisterType<LinesDecoratorComponent>().AsSelf().As<ILineModelProvider>()
                .As<Core.ReelsSceneObjects.IReelsLinesObject>().As<Core.ReelsSceneObjects.IMultiEngineReelsLinesObject>().InstancePerLifetimeScope();
            builder.RegisterType<RegularSpinAnimationComponent>().InstancePerLifetimeScope();
            builder.RegisterType<ScatterAnimationComponent>().InstancePerLifetimeScope();
            builder.RegisterType<FreeSpinAnimationComponent>().InstancePerLifetimeScope();
            builder.RegisterType<BonusAnimationComponent>().InstancePerLifetimeScope();
            builder.RegisterType<OutOfCoinsComponent>().InstancePerLifetimeScope();
        }
    }
}
