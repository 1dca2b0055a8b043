using Autofac;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Shared.BootstrapperModules
{
    /// <summary>
    /// The components of a machine with several reel engines, for the container-built builders: the game
    /// state machine's set with the multi-engine reel engines (the slot's IMultiReelEngine) and icon models; the machine's parameters (a
    /// multi-engine slot's, which the machine's module registers as its slot parameters) also as the engines'
    /// parameters and their places on the view, the response split over the engines, and each engine's reels config, game config, icon enumerator, icon model and icon layers as the machines' parts take them, and each engine's win lines. The machine's own module registers what differs after this.
    /// </summary>
    public class MultiEngineComponentsBuilderModule : DynamicGameStateMachineBuilderModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.Register(c => (IMultiEngineSlotParams)c.Resolve<IGraphicsSlotParams>()).InstancePerLifetimeScope();
            builder.Register(c => (IMultiEngineReelMapping)c.Resolve<IGraphicsSlotParams>()).InstancePerLifetimeScope();
            builder.Register(c => new MultiEngineResponseHolder(c.Resolve<IMultiEngineSlotParams>().Params.Count))
                .As<IMultiEngineResponseHolder>().InstancePerLifetimeScope();
            builder.Register(c => new MultiEngineReelEngineComponent()).As<ReelEngineComponentBase>().InstancePerLifetimeScope();
            builder.Register(c => (IMultiReelsConfigs)c.Resolve<IGraphicsSlotParams>()).InstancePerLifetimeScope();
            builder.Register(c => (IMultiReelEngine)c.Resolve<ReelEngineComponentBase>()).InstancePerLifetimeScope();
            builder.RegisterType<MultiGameConfig>().As<IMultiGameConfig>().InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineReelEngineParts>().As<IMultiEngineIconEnumerators>().As<IMultiEngineIconRenderObjects>().InstancePerLifetimeScope();
            builder.Register(c => (IMultiIconModel)c.Resolve<DefaultIconModelComponent>()).InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineIconModelComponent>().As<DefaultIconModelComponent>().InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineDefaultReelEngineComponent>().InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineRegularSpinAnimationComponent>().As<RegularSpinAnimationComponent>().InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineScatterAnimationComponent>().As<ScatterAnimationComponent>().InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineBonusAnimationComponent>().As<BonusAnimationComponent>().InstancePerLifetimeScope();
        }
    }
}
