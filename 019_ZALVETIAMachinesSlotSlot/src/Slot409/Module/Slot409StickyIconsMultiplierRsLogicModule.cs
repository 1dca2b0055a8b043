/*
 * Wires, through Autofac, two parallel sets of sticky icon controllers: one draws into holders
 * named sticky_multiplier_icons_holder_N and the other into anim_icons_holder_N, with N being 4, 5
 * and 6. In each set, the movement controller for a given N feeds a reel controller given the same
 * N, and the three reel controllers are wrapped in one composite exposed as IStickyIconController
 * under a set-specific name. Load builds both sets, then builds a
 * Slot409StickyIconsMultiplierController from both composites, a Slot409MultiplierProvider and a
 * popup manager. Every registration here is one instance per lifetime scope.
 */
using System.Collections.Generic;
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.MultiplierReSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
    
    public class Slot409StickyIconsMultiplierRsLogicModule : Autofac.Module
    {
        
        /// <summary>
        /// nameof yields the constant's own identifier, so each key's value equals its name. This
        /// key names both the multiplier composite and the Slot409StickyIconsMultiplierController,
        /// and Autofac keeps them apart because a named service is keyed by name and type together.
        /// </summary>
        public const string StickyRegularReSpinsWithMultiplier = nameof(StickyRegularReSpinsWithMultiplier);
        
        /// <summary>
        /// Each of these keys names one movement controller and one reel controller: Index1 goes
        /// with holder suffix and reel number 4, Index2 with 5, and Index3 with 6.
        /// </summary>
        public const string StickyScatterRegularReSpinsEngineIndex1WithMultiplier = nameof(StickyScatterRegularReSpinsEngineIndex1WithMultiplier);
        public const string StickyScatterRegularReSpinsEngineIndex2WithMultiplier = nameof(StickyScatterRegularReSpinsEngineIndex2WithMultiplier);
        public const string StickyScatterRegularReSpinsEngineIndex3WithMultiplier = nameof(StickyScatterRegularReSpinsEngineIndex3WithMultiplier);

        
        
        /// <summary>
        /// Same scheme for the frame set. Its composite is the first IStickyIconController passed
        /// to Slot409StickyIconsMultiplierController.
        /// </summary>
        public const string StickyRegularReSpinsWithFrame = nameof(StickyRegularReSpinsWithFrame);
        
        public const string StickyScatterRegularReSpinsEngineIndex1WithFrame = nameof(StickyScatterRegularReSpinsEngineIndex1WithFrame);
        public const string StickyScatterRegularReSpinsEngineIndex2WithFrame = nameof(StickyScatterRegularReSpinsEngineIndex2WithFrame);
        public const string StickyScatterRegularReSpinsEngineIndex3WithFrame = nameof(StickyScatterRegularReSpinsEngineIndex3WithFrame);


        
        
      
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // Both sets register the same types under disjoint names, so their order here does not
            // affect named resolution. For an unnamed resolve of DefaultStickyIconsReelController,
            // Autofac's default is the last AsSelf registration, which is the frame set's Index3
            // reel.
            RegisterMultiplierStickyLogic(builder);
            RegisterFrameStickyLogic(builder);

            // The lambda runs at resolve time, so Slot409MultiplierProvider may be registered
            // after it. Argument order matters: the frame and multiplier composites are both
            // IStickyIconController, so swapping the two names would swap the sets without any
            // error. This controller is registered only by name, so callers must use ResolveNamed.
            builder.Register(c => new Slot409StickyIconsMultiplierController(
                c.Resolve<Slot409MultiplierProvider>(),
                c.ResolveNamed<IStickyIconController>(StickyRegularReSpinsWithFrame),
                c.ResolveNamed<IStickyIconController>(StickyRegularReSpinsWithMultiplier),
                c.Resolve<IMachineOpenPopupManager>()))
                .Named<Slot409StickyIconsMultiplierController>(StickyRegularReSpinsWithMultiplier)
                .InstancePerLifetimeScope();


            // With one provider per lifetime scope, the controller above and any other consumer in
            // the same scope share a single instance.
            builder.RegisterType<Slot409MultiplierProvider>().InstancePerLifetimeScope();

        }





           
        /// <summary>
        /// Registers three movement-to-reel pairs and one composite for the multiplier holders.
        /// Each pair must share its key so that the reel controller receives its own movement
        /// controller.
        /// </summary>
        private void RegisterMultiplierStickyLogic(ContainerBuilder builder)
        {
            // TypedParameter matches by parameter type, so 0 fills an int constructor parameter
            // and the holder name fills a string one. The position calculator is resolved by the
            // name StickyRegularReSpins whenever this controller is built. Example: for Index1 the
            // holder name interpolates to sticky_multiplier_icons_holder_4.
            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(new TypedParameter(typeof(int), 0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>("StickyRegularReSpins"))
                .WithParameter(new TypedParameter(typeof(string), $"sticky_multiplier_icons_holder_{4}"))
                .Named<IIconMovementController>(StickyScatterRegularReSpinsEngineIndex1WithMultiplier)
                .InstancePerLifetimeScope();


            // Gets 4, matching the holder suffix above, and the movement controller keyed Index1.
            // AsSelf also makes this reel controller resolvable without a name.
            builder.RegisterType<DefaultStickyIconsReelController>()
                .AsSelf()
                .WithParameter(new TypedParameter(typeof(int), 4))
                .WithParameter(ResolvedParameter.ForNamed<IIconMovementController>(StickyScatterRegularReSpinsEngineIndex1WithMultiplier))
                .Named<DefaultStickyIconsReelController>(StickyScatterRegularReSpinsEngineIndex1WithMultiplier)
                .InstancePerLifetimeScope();



            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(new TypedParameter(typeof(int), 0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>("StickyRegularReSpins"))
                .WithParameter(new TypedParameter(typeof(string), $"sticky_multiplier_icons_holder_{5}"))
                .Named<IIconMovementController>(StickyScatterRegularReSpinsEngineIndex2WithMultiplier)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>()
                .AsSelf()
                .WithParameter(new TypedParameter(typeof(int), 5))
                .WithParameter(ResolvedParameter.ForNamed<IIconMovementController>(StickyScatterRegularReSpinsEngineIndex2WithMultiplier))
                .Named<DefaultStickyIconsReelController>(StickyScatterRegularReSpinsEngineIndex2WithMultiplier)
                .InstancePerLifetimeScope();


            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(new TypedParameter(typeof(int), 0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>("StickyRegularReSpins"))
                .WithParameter(new TypedParameter(typeof(string), $"sticky_multiplier_icons_holder_{6}"))
                .Named<IIconMovementController>(StickyScatterRegularReSpinsEngineIndex3WithMultiplier)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>()
                .AsSelf()
                .WithParameter(new TypedParameter(typeof(int), 6))
                .WithParameter(ResolvedParameter.ForNamed<IIconMovementController>(StickyScatterRegularReSpinsEngineIndex3WithMultiplier))
                .Named<DefaultStickyIconsReelController>(StickyScatterRegularReSpinsEngineIndex3WithMultiplier)
                .InstancePerLifetimeScope();


            // Building the composite by hand fixes the list order at Index1, Index2, Index3. This
            // single registration exposes two named services, and within a scope both names return
            // the same composite instance.
            builder.Register(c => new DefaultStickyIconsCompositeReelController(
                    new List<DefaultStickyIconsReelController>
                    {
                        c.ResolveNamed<DefaultStickyIconsReelController>(StickyScatterRegularReSpinsEngineIndex1WithMultiplier),
                        c.ResolveNamed<DefaultStickyIconsReelController>(StickyScatterRegularReSpinsEngineIndex2WithMultiplier),
                        c.ResolveNamed<DefaultStickyIconsReelController>(StickyScatterRegularReSpinsEngineIndex3WithMultiplier)
                    }))
                .AsSelf()
                .Named<DefaultStickyIconsCompositeReelController>(StickyRegularReSpinsWithMultiplier)
                .Named<IStickyIconController>(StickyRegularReSpinsWithMultiplier)
                .InstancePerLifetimeScope();
        }
        
        /// <summary>
        /// Mirrors the multiplier registration and differs only in the holder prefix
        /// anim_icons_holder_ and the WithFrame keys.
        /// </summary>
        private void RegisterFrameStickyLogic(ContainerBuilder builder)
        {
            // Example: Index1 here resolves to holder anim_icons_holder_4 and uses the same
            // StickyRegularReSpins calculator as the multiplier set.
            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(new TypedParameter(typeof(int), 0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>("StickyRegularReSpins"))
                .WithParameter(new TypedParameter(typeof(string), $"anim_icons_holder_{4}"))
                .Named<IIconMovementController>(StickyScatterRegularReSpinsEngineIndex1WithFrame)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>()
                .AsSelf()
                .WithParameter(new TypedParameter(typeof(int), 4))
                .WithParameter(ResolvedParameter.ForNamed<IIconMovementController>(StickyScatterRegularReSpinsEngineIndex1WithFrame))
                .Named<DefaultStickyIconsReelController>(StickyScatterRegularReSpinsEngineIndex1WithFrame)
                .InstancePerLifetimeScope();



            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(new TypedParameter(typeof(int), 0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>("StickyRegularReSpins"))
                .WithParameter(new TypedParameter(typeof(string), $"anim_icons_holder_{5}"))
                .Named<IIconMovementController>(StickyScatterRegularReSpinsEngineIndex2WithFrame)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>()
                .AsSelf()
                .WithParameter(new TypedParameter(typeof(int), 5))
                .WithParameter(ResolvedParameter.ForNamed<IIconMovementController>(StickyScatterRegularReSpinsEngineIndex2WithFrame))
                .Named<DefaultStickyIconsReelController>(StickyScatterRegularReSpinsEngineIndex2WithFrame)
                .InstancePerLifetimeScope();




            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(new TypedParameter(typeof(int), 0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>("StickyRegularReSpins"))
                .WithParameter(new TypedParameter(typeof(string), $"anim_icons_holder_{6}"))
                .Named<IIconMovementController>(StickyScatterRegularReSpinsEngineIndex3WithFrame)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>()
                .AsSelf()
                .WithParameter(new TypedParameter(typeof(int), 6))
                .WithParameter(ResolvedParameter.ForNamed<IIconMovementController>(StickyScatterRegularReSpinsEngineIndex3WithFrame))
                .Named<DefaultStickyIconsReelController>(StickyScatterRegularReSpinsEngineIndex3WithFrame)
                .InstancePerLifetimeScope();



            // Registered as the frame composite; Load passes it as the second constructor argument
            // of Slot409StickyIconsMultiplierController.
            builder.Register(c => new DefaultStickyIconsCompositeReelController(
                    new List<DefaultStickyIconsReelController>
                    {
                        c.ResolveNamed<DefaultStickyIconsReelController>(StickyScatterRegularReSpinsEngineIndex1WithFrame),
                        c.ResolveNamed<DefaultStickyIconsReelController>(StickyScatterRegularReSpinsEngineIndex2WithFrame),
                        c.ResolveNamed<DefaultStickyIconsReelController>(StickyScatterRegularReSpinsEngineIndex3WithFrame)
                    }))
                .AsSelf()
                .Named<DefaultStickyIconsCompositeReelController>(StickyRegularReSpinsWithFrame)
                .Named<IStickyIconController>(StickyRegularReSpinsWithFrame)
                .InstancePerLifetimeScope();
        }

    }
    
}
