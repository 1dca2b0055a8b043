/*
 * Wires up the top fake-reel watermark and the fake-reels animation component in the Autofac
 * container. The registrations form one chain of objects: a UI-backed watermark state provider,
 * then a render node factory built on that provider, then an engine controller that uses the
 * factory with the scene and the reel engine, then a WatermarkComponent that joins the controller
 * with the initializers. Named registrations keep the parts of this top set bound to each other.
 * Lambdas resolve their parts only when an instance is requested, so the order of the calls is not
 * what links them.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.Watermarks;
using ZALVETIA.Machines.Slot.Slot.Slot270;
using ZALVETIA.Machines.Slot.Slot.Slot270.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot275.Watermark;
using ZALVETIA.Machines.Slot.Slot.Slot421.FakeReelsIconAnimation;
using ZALVETIA.Machines.Slot.Slot.Slot421.FakeReelsIconAnimation.Watermark;
using Evtero;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Module
{
    public class Slot421FakeReelAnimationModule : Autofac.Module
    {
        /// <summary>
        /// Keys for the named registrations; each key links a Named call to its matching
        /// ResolveNamed call inside RegisterWatermark, so the top set resolves its own parts and
        /// not others registered under the same interfaces.
        /// </summary>
        private const string WaterMarkStateProviderTopId = "WaterMarkStateProviderTopId";
        private const string WatermarkInitializerTopId = "WatermarkInitializerTopId";
        private const string RenderNodeFactoryTopId = "RenderNodeFactoryTopId";
        private const string EngineControllerTopId = "EngineControllerTopId";

        /// <summary>
        /// Slot275WatermarkDataProvider is per lifetime scope under both interfaces, so the engine
        /// controller and the WatermarkComponent in one scope share the same data provider
        /// instance. The animation component at the end has no lifetime call, so each resolve
        /// creates a new one.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // Register WatermarkDataProvider
            builder.RegisterType<Slot275WatermarkDataProvider>()
                .As<IWatermarkDataProvider<Slot270WaterItem>, IWatermarkInitializeStateProvider>()
                .InstancePerLifetimeScope();

            // Register IWatermarkIconsConfig
            builder.RegisterType<Slot421WatermarkConfig>()
                .As<IWatermarkIconsConfig>()
                .InstancePerLifetimeScope();

            // Register Watermark Top
            RegisterWatermark<Slot421StickyWatermarkUiControl>(builder,
                WaterMarkStateProviderTopId,
                WatermarkInitializerTopId,
                RenderNodeFactoryTopId,
                "frame_holder_top",
                EngineControllerTopId,
                "FakeReelsAnimation",
                "frame_top");

            // Register Animation
            builder.RegisterType<Slot421FakeReelsAnimationComponent>();
        }

        /// <summary>
        /// Trace for the top call: resolving the WatermarkComponent named "FakeReelsAnimation"
        /// builds the controller named EngineControllerTopId for the "frame_holder_top" holder.
        /// That controller gets the factory named RenderNodeFactoryTopId, built over the single
        /// shared state provider for "frame_top". The state provider is a single instance for the
        /// whole container, and its interfaces resolve to that same object. The engine controller
        /// lives per scope, while the factory and the component are new on each resolve.
        /// </summary>
        private void RegisterWatermark<T>(ContainerBuilder builder,
            string waterMarkStateProviderName,
            string watermarkInitializerName,
            string renderNodeFactoryName,
            string frameHolderName,
            string engineControllerName,
            string componentId,
            string frameId) where T : UiControl
        {
            // Register IWatermarkStateProvider
            builder.Register(c => new Slot421WatermarkStateProvider<T>(
                    c.Resolve<Slots.Common.Machines.Resources.ISlotUiControlFactory>(),
                    frameId))
                .As<IWatermarkStateProvider<Slot270WaterItem>, IWatermarkInitializer>()
                .Named<IWatermarkStateProvider<Slot270WaterItem>>(waterMarkStateProviderName)
                .Named<IWatermarkInitializer>(watermarkInitializerName)
                .SingleInstance();

            // Register WatermarkRenderNodeFactory
            builder.Register(c => new WatermarkRenderNodeFactory<Slot270WaterItem>(
                    c.ResolveNamed<IWatermarkStateProvider<Slot270WaterItem>>(waterMarkStateProviderName),
                    c.Resolve<Game>()))
                .As<IWatermarkRenderNodeFactory<Slot270WaterItem>>()
                .Named<IWatermarkRenderNodeFactory<Slot270WaterItem>>(renderNodeFactoryName);

            // Register IWatermarkEngineController
            builder.Register(c =>
                    new Slot421WatermarkEngineController<Slot270WaterItem>(
                        frameHolderName,
                        c.Resolve<ZALVETIA.Machines.Slot.Scene.ISlotSceneProvider>(),
                        c.ResolveNamed<IWatermarkRenderNodeFactory<Slot270WaterItem>>(renderNodeFactoryName),
                        c.Resolve<IWatermarkDataProvider<Slot270WaterItem>>(),
                        c.Resolve<ZALVETIA.Machines.Core.IReelEngine>()))
                .As<ISlot421WatermarkEngineController<Slot270WaterItem>, IWatermarkEngineController>()
                .Named<IWatermarkEngineController>(engineControllerName)
                .InstancePerLifetimeScope();

            // Register WatermarkComponent
            builder.Register(c => new WatermarkComponent(
                    c.ResolveNamed<IWatermarkEngineController>(engineControllerName),
                    c.ResolveNamed<IWatermarkInitializer>(watermarkInitializerName),
                    c.Resolve<IWatermarkInitializeStateProvider>()))
                .Named<WatermarkComponent>(componentId);
        }
    }
}
