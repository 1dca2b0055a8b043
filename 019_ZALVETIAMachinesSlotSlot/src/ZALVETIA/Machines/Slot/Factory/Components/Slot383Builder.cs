/*
 * Defines the Slot383 builder in two parts. The generic one sits on the dynamic state-machine base
 * and takes a module type derived from Slot383MaasBuilderModule with a parameterless constructor;
 * the non-generic class fixes that module type. The generic AddComponentsInternal runs the base
 * setup and removes three defaults. It then adds shared and Slot383-specific components and
 * registers the jackpots, Maas configuration and fast-spin components. The fast-spin feature comes
 * from a virtual method, so a derived builder can gate fast spin with another feature.
 */
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus;
using ZALVETIA.Machines.Shared.Slot.Footer.FastStop;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.TypedBet;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot383.Module;
using ZALVETIA.Machines.Slot.Slot.Slot383.Scatters;
using ZALVETIA.Machines.Slot.Slot.Slot383.Wheel;
using Slots.Common.FeatureChecker;
using ZALVETIA.Machines.Slot.Slot.Slot383.Monkey;
using ZALVETIA.Machines.Slot.Slot.Slot383.FreeSpins;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Fixes the module type for the concrete machine; it adds no components of its own.
    /// </summary>
    public class Slot383Builder : Slot383Builder<Slot383MaasBuilderModule>
    {
        public Slot383Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }
    }
    
    public class Slot383Builder<T> : DynamicGameStateMachineIocBuilder<T> where T : Slot383MaasBuilderModule, new()
    {
        public Slot383Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            // Runs first so the removals below act on the components the base setup registered.
            base.AddComponentsInternal();

            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<StartBonusComponent>();

            // Besides the Slot383 components, this adds two caching components for social jackpot
            // bonus data and bet info, and reuses the Slot311 free-spins recovery fake-reels
            // update.
            Bootstrapper
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<LandedIconComponent>()
                .AddComponent<CompositeLandingAnimatorComponent>()
                .AddComponent<InfoTooltipComponent>()
                .AddComponent<DefaultSlotFastStopComponent>()
                .AddComponent<Slot383MonkeyAnimationComponent>()
                .AddComponent<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .AddComponent<Slot383ScatterCoinComponent>()
                .AddComponent<SocialJackpotBonusDataCachingComponent>()
                .AddComponent<SocialJackpotBetInfoCachingComponent>()
                .AddComponent<Slot383FreeSpinsAfterBonusComponent>()
                .AddComponent<Slot383TotalWinAnimationComponent>()
                .AddComponent<Slot383FreeSpinsCounterComponent>()
                .AddComponent<TypedBetLogicComponent>()
                .AddComponent<AutoSpinsFreeSpinsSoundComponent>();

            // Here ConfigureMaasComponents follows the named jackpot registration, so the social
            // jackpot components are already present when it runs.
            Bootstrapper.AddDefaultJackpotComponents()
                .AddSocialJackpotComponents("Slot383MegaJackpot")
                .ConfigureMaasComponents();

            // GetFastSpinFeatureType is called during this setup, so an override's value decides
            // which feature the fast-spin components depend on.
            Bootstrapper.AddDefaultFastSpinComponents(GetFastSpinFeatureType())
                .AddCommonSocialJackpotComponents();
        }

        /// <summary>
        /// Returns Slot383FastSpin by default; overriding it changes the fast-spin feature without
        /// rewriting AddComponentsInternal.
        /// </summary>
        protected virtual FeatureType GetFastSpinFeatureType()
        {
            return FeatureType.Slot383FastSpin;
        }
    }
}
