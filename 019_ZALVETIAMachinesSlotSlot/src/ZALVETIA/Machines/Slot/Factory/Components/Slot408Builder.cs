/*
 * Builds the component set for a multi-engine slot state machine driven by
 * Slot408MaasBuilderModule. After the base registration, four shared components are removed. A
 * single chain then adds popups, landing, draw order, fake reels, wilds, watermarks, sound and
 * jackpot landing, followed by the jackpot components and ConfigureMaasComponents. The social
 * jackpot constant and the fast spin feature type both come from
 * SlotFeaturesDependencyConstantsProvider rather than literals.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.Footer.FastStop;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ZALVETIA.Machines.Shared.Slot.Watermarks;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot367.Landing;
using ZALVETIA.Machines.Slot.Slot.Slot377.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot408;
using ZALVETIA.Machines.Slot.Slot.Slot408.Action.BaseGame;
using ZALVETIA.Machines.Slot.Slot.Slot408.Landing;
using ZALVETIA.Machines.Slot.Slot.Slot408.Module;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot408Builder : MultiEngineGameStateMachineIocBuilder<Slot408MaasBuilderModule>
    {
        public Slot408Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            // Runs first so that the removals below are applied to the list the base has already
            // filled.
            base.AddComponentsInternal();

            // PopupEventSenderComponent is removed together with the other three components, and
            // nothing below adds it back.
            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<StartBonusComponent>()
                .RemoveComponent<PopupEventSenderComponent>();

            // WatermarkComponent is registered twice, under the names BottomComponent and
            // TopComponent; the names are what keep the two registrations apart. The jackpot
            // constant is read by indexing JackpotDependencyConstantsProviders with
            // NamedJackpot.MeowWheelJackpot. Here the jackpot components go in before
            // ConfigureMaasComponents, not after it.
            Bootstrapper
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<LandedIconComponent>()
                .AddComponent<InfoTooltipComponent>()
                .InsertAfter<CompositeLandingAnimatorComponent, LandedIconComponent>()
                .AddComponent<MultiEngineIconsDrawOrderComponent>()
                .AddComponent<AfterStopDelayComponent>()
                .AddComponent<Slot377TotalWinAnimationComponent>()
                .AddComponent<Slot311FakeReelsInitGameUpdateComponent>()
                .AddComponent<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .AddComponent<Slot408WildsInitComponent>()
                .AddNamedComponent<WatermarkComponent>("BottomComponent")
                .AddNamedComponent<WatermarkComponent>("TopComponent")
                .AddComponent<AnticipationComponent>()
                .AddComponent<Slot408SoundComponent>()
                .AddComponent<Slot408JackpotLandingComponent>()
                .AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents(SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.MeowWheelJackpot].JackpotDependencyConstant)
                .ConfigureMaasComponents();

            // Fast spin is added last, in its own statement, with the feature type the provider
            // gives.
            Bootstrapper.AddDefaultFastSpinComponents(SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType);
        }
    }
}
