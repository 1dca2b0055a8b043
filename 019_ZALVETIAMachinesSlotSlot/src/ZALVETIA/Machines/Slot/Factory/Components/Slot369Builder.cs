/*
 * Assembles the component list for one slot machine on the dynamic game state machine builder
 * rather than the multi-engine one. The non-generic class fixes the module to
 * Slot369BuilderModule, while the generic class lets a subclass supply a derived module.
 * AddComponentsInternal takes the base defaults and removes four shared components. It then adds
 * the common popup, landing and sound components, followed by the machine's wheel and free-spins
 * components and the jackpot setup. Last, it calls the virtual AddFastSpinComponents hook.
 */
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Components;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot369;
using ZALVETIA.Machines.Slot.Slot.Slot369.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot369.FreeSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot369.Modules;
using ZALVETIA.Machines.Slot.Slot.Slot369.Wheel.Wheel;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot369Builder : Slot369Builder<Slot369BuilderModule>
    {
        public Slot369Builder(SlotBootstrapper bootstrapper) : base(bootstrapper) { }
    }

    public class Slot369Builder<T> : DynamicGameStateMachineIocBuilder<T>
        where T : Slot369BuilderModule, new()
    {
        public Slot369Builder(SlotBootstrapper bootstrapper) : base(bootstrapper) { }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();
            // PopupEventSenderComponent is removed here along with the wild activator,
            // anticipators activator and start bonus components.
            Bootstrapper.RemoveComponent<CommonWildActivatorComponent>()
                    .RemoveComponent<AnticipatorsActivatorComponent>()
                    .RemoveComponent<StartBonusComponent>()
                    .RemoveComponent<PopupEventSenderComponent>()
                    ;
                    
            Bootstrapper.AddComponent<AlternativeAutoSpinsSoundComponent>()
                    .AddComponent<CustomBackgroundComponent>()
                    .AddComponent<PaytablePopupComponent>()
                    .AddComponent<OutOfCoinsComponent>()
                    .AddComponent<InfoTooltipComponent>()
                    .AddComponent<DefaultIconsDrawOrderComponent>()
                    .AddComponent<CompositeLandingAnimatorComponent>()
                    .AddComponent<AnticipationComponent>()
                    .AddComponent<LandedIconComponent>()
                    .AddComponent<BaseLandingAnimationComponent>()
                    .AddComponent<AfterStopDelayComponent>()
                    .AddComponent<StartSlotComponent>()
                    .AddComponent<ConditionalWelcomeSoundComponent>()
                    .AddComponent<Slot369UpdateStartGameDataComponent>()
                    ;
                    
            // Wheel, free-spins total-win and counter components specific to this machine (the wheel's game
            // takes the footer through its decorator).
            Bootstrapper.AddComponent<SpinStopFooterDecoratorComponent>()
                .AddComponent<Slot369WheelComponent>()
                .AddComponent<Slot369FreeSpinsTotalWinAnimationComponent>()
                .AddComponent<Slot369FreeSpinsCounterComponent>()
                ;
                
            // The social jackpot name is not written as a string: it is read from
            // SlotFeaturesDependencyConstantsProvider under the NamedJackpot.Slot369MegaJackpot
            // key. It therefore follows whatever constant that provider holds.
            Bootstrapper.AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents(jackpotInfoName: SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.Slot369MegaJackpot].JackpotDependencyConstant)
                .ConfigureMaasComponents();

            // This runs after the jackpot setup, so the fast-spin registrations are the last
            // changes this method makes.
            AddFastSpinComponents();
        }

        protected virtual void AddFastSpinComponents()
        {
            // Registers four fast-spin components one by one: button visibility, button animation,
            // spin logic and idling. Each has the same segment condition, so it is available only
            // when the feature checker reports the provider's FastSpinFeatureType as enabled. A
            // subclass can override this hook to change or drop the whole group.
            Bootstrapper.BuildComponentRegistration<DefaultFastSpinButtonVisibilityComponent>()
                .AvailableWithSegmentCondition((fc) => fc.IsEnabled(SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType))
                .BuildRegistration()
                ;

            Bootstrapper.BuildComponentRegistration<DefaultFastSpinButtonAnimationComponent>()
                .AvailableWithSegmentCondition((fc) => fc.IsEnabled(SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType))
                .BuildRegistration()
                ;

            Bootstrapper.BuildComponentRegistration<DefaultFastSpinSpinLogicComponent>()
                .AvailableWithSegmentCondition((fc) => fc.IsEnabled(SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType))
                .BuildRegistration()
                ;

            Bootstrapper.BuildComponentRegistration<DefaultFastSpinIdlingComponent>()
                .AvailableWithSegmentCondition((fc) => fc.IsEnabled(SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType))
                .BuildRegistration()
                ;
        }
    }
}
