/*
 * Configures the Slot450 machine as a generic multi-engine builder whose module type derives from
 * Slot450MaasBuilderModule. Its constructor is protected, so only subclasses such as the
 * non-generic Slot450Builder can create it. The build runs the base defaults and removes three
 * generic components. It then registers a reel engine along with the machine's background,
 * character, wheel, bet-change and cash-icon components, and calls ConfigureMaasComponents.
 * Jackpot and three social jackpot registrations follow, and fast-spin components are added last.
 */
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.AverageBet.AverageBetInfo;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot450.Components;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Character;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot450.Module;
using ZALVETIA.Machines.Shared.Slot.Anticipation;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot450Builder<T> : MultiEngineGameStateMachineIocBuilder<T>
        where T : Slot450MaasBuilderModule, new()
    {
        /// <summary>
        /// The constructor is protected, so the generic type cannot be created directly. Use
        /// Slot450Builder or another subclass instead.
        /// </summary>
        protected Slot450Builder(SlotBootstrapper bootstrapper) 
            : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            // The base registration runs first so the removals below act on the components it
            // registered.
            base.AddComponentsInternal();

            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<StartBonusComponent>();
            
            // MultiEngineDefaultReelEngineComponent is the only AddComponent call here that takes
            // an argument, 0, which goes to that overload. LandedIconComponent is registered
            // immediately before the InsertAfter call that names it with
            // CompositeLandingAnimatorComponent.
            Bootstrapper
                .AddComponent<MultiEngineDefaultReelEngineComponent>(0)
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<StartSlotComponent>()
                .AddComponent<InfoTooltipWithButtonCloseComponent>()
                .AddComponent<Slot450CustomBackgroundComponent>()
                .AddComponent<ConditionalWelcomeSoundComponent>()
                .AddComponent<TotalWinAnimationComponentNew>()
                .AddComponent<CustomFreeSpinsIndicatorComponent>()
                .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                .AddComponent<LandedIconComponent>()
                .InsertAfter<CompositeLandingAnimatorComponent, LandedIconComponent>()
                .AddComponent<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .AddComponent<Slot311FakeReelsInitGameUpdateComponent>()
                .AddComponent<AnticipationComponent>()
                .AddComponent<SpinStopFooterDecoratorComponent>()
                .AddComponent<Slot450BetChangeComponent>()
                .AddComponent<Slot450CashIconsComponent>()
                .AddComponent<Slot450CharacterIdleAnimationHandler>()
                .AddComponent<Slot450WheelShowComponent>()
                .ConfigureMaasComponents();

            // There are three social jackpot registrations, in the order Minor, Grand, Major. Each
            // constant is read from the provider's JackpotDependencyConstantsProviders entry for
            // that NamedJackpot, and all three follow the single common social jackpot setup added
            // just before them.
            Bootstrapper
                .AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents(SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.Minor].JackpotDependencyConstant)
                .AddSocialJackpotComponents(SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.Grand].JackpotDependencyConstant)
                .AddSocialJackpotComponents(SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.Major].JackpotDependencyConstant);

            // The fast-spin feature type comes from SlotFeaturesDependencyConstantsProvider, as it
            // does in Slot442Builder.
            Bootstrapper
                .AddDefaultFastSpinComponents(SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType);
        }
    }

    /// <summary>
    /// This public concrete builder supplies Slot450MaasBuilderModule as the module type to the
    /// protected generic constructor.
    /// </summary>
    public class Slot450Builder : Slot450Builder<Slot450MaasBuilderModule>
    {
        public Slot450Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }
    }
}
