/*
 * Autofac module that keeps the Slot383 MAAS registrations and then puts Slot426 types in their
 * place: the fast-spin data provider, the scaled spin animation and the draw-order component. The
 * overridden hooks replace the base choices for the fast-spin module, the spin response provider
 * and the line action provider.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot383.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot383.Module;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;

namespace ZALVETIA.Machines.Slot.Slot.Slot426
{
    public class Slot426BuilderModule : Slot383MaasBuilderModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // base.Load runs first, so these registrations come after the base ones. In Autofac
            // the last registration for a service becomes its default, so the Slot426 types win
            // wherever FastSpinDataProvider or RegularSpinAnimationComponent is resolved.
            base.Load(builder);
            builder.RegisterType<Slot426FastSpinDataProvider>().As<FastSpinDataProvider>().InstancePerLifetimeScope();
            // The typed string parameter fills the component's string constructor argument with
            // "lines_holder", the same holder name the line action provider is given below.
            builder.RegisterType<Slot426ScaleRegularSpinAnimationComponent>().As<RegularSpinAnimationComponent>().WithParameter(TypedParameter.From("lines_holder")).InstancePerLifetimeScope();
            // Built by a lambda from Slot383IconsConfig and registered only as its own concrete
            // type, one instance per lifetime scope.
            builder.Register(c => new Slot426MultiEngineIconsDrawOrderComponent(
                c.Resolve<Slot383IconsConfig>())
            ).InstancePerLifetimeScope();
        }

        protected override void RegisterFastSpinsModule(ContainerBuilder builder)
        {
            builder.RegisterModule<Slot426FastSpinModule>();
        }

        protected override void RegisterSpinResponseProvider(ContainerBuilder builder)
        {
            builder.RegisterType<Slot426MaasSpinResponseProvider>().As<Slot383.Providers.ISlot383SpinResponseProvider>().InstancePerLifetimeScope();
        }

        protected override void RegisterLineActionProvider(ContainerBuilder builder)
        {
            // Each dependency is resolved explicitly, and the two sound models are picked by their
            // keys. The provider is registered under the LineAnimation name, so it is reached only
            // by resolving ISlotActionProvider with that name.
            builder.Register(c => new Slot426LineActionProvider("lines_holder",
                    c.Resolve<ZALVETIA.Machines.Core.ReelNetAPI.IResponseProvider<Core.ReelNetAPI.SpinResponse>>(),
                    c.ResolveKeyed<Core.Sounds.IReelSoundModel>("RegularSounds"),
                    c.ResolveKeyed<Core.Sounds.IReelSoundModel>("FreeSpinsSounds"),
                    c.Resolve<Common.Infra.ISlotStateProvider>(),
                    c.Resolve<Core.IReelEngine>(),
                    c.Resolve<SlotCommon.IGraphicsSlotParams>(),
                    c.Resolve<Scene.ISlotSceneProvider>(),
                    c.Resolve<Core.BaseGame.Config.IGameConfig>(),
                    c.Resolve<Shared.Slot.FastSpin.ISlotFastSpinConditionProvider>()))
                .Named<ISlotActionProvider>(LineAnimation).InstancePerLifetimeScope();
        }
    }
}
