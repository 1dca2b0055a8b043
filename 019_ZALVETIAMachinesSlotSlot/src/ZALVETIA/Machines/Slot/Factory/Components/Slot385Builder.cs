/*
 * Builds the component set for slot 385 and for any builder that derives from the generic form
 * with another module type. The non-generic class only fixes the module to Slot385BuilderModule,
 * and the generic class does the work. AddComponentsInternal runs the base registration, removes
 * three components and adds jackpot, state-machine, popup, landing, feature and sound components
 * in one chain. The social jackpot key comes from a virtual method, so a subclass can change that
 * key while reusing the whole chain.
 */
using ZALVETIA.Machines.Shared.Environment.Factory;
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.Counters.RegularCountersPanel;
using ZALVETIA.Machines.Shared.Slot.Factory;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.SlotEventSenders;
using ZALVETIA.Machines.Shared.Slot.SoundsComponents;
using ZALVETIA.Machines.Shared.Slot.SpecialFeatures.Films.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot317.HoldScat;
using ZALVETIA.Machines.Slot.Slot.Slot317.ReSpins.BeforeAfter;
using ZALVETIA.Machines.Slot.Slot.Slot317.ReSpins.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot356.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot356.DrawOrderComponent;
using ZALVETIA.Machines.Slot.Slot.Slot356.InfoTooltip;
using ZALVETIA.Machines.Slot.Slot.Slot356.ReSpins.RegularReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot356.ReSpins.WinAnimation;
using ZALVETIA.Machines.Slot.Slot.Slot385.Module;
using ZALVETIA.Machines.Slot.Slot.Slot385.ReSpins.RegularReSpinsWithMultiplier.Highlight;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Slot 385 builder.
    /// </summary>
    public class Slot385Builder : Slot385Builder<Slot385BuilderModule>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="bootstrapper">Bootstrapper.</param>
        public Slot385Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }
    }

    /// <summary>
    /// Slot 385 builder.
    /// </summary>
    public class Slot385Builder<T> : MultiEngineGameStateMachineIocBuilder<T>
        where T : Slot385BuilderModule, new()
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="bootstrapper">Bootstrapper.</param>
        public Slot385Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }

        /// <inheritdoc />
        protected override void AddComponentsInternal()
        {
            // Base registrations run first, so the removals below apply to the set the base
            // produced.
            base.AddComponentsInternal();

            #region Remove

            // Here PopupEventSenderComponent is removed, where the 384, 388 and 393 builders
            // remove StartBonusComponent instead.
            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<PopupEventSenderComponent>();

            #endregion

            #region Add

            // Jackpot registration leads this chain. Its key is taken from
            // SocialJackpotDependencyConstant, so an override takes effect here. The rest mixes
            // components from the Slot317 and Slot356 namespaces with the Slot385 highlight frame,
            // added in the listed order. This builder has no ConfigureMaasComponents step and no
            // fast-spin section.
            Bootstrapper
                .AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents(SocialJackpotDependencyConstant())
                .AddComponent<StateMachineStateComponent>()
                .AddComponent<TransitionComponent>()
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<LandedIconComponent>()
                .AddComponent<CompositeLandingAnimatorComponent>()
                .AddComponent<TotalWinAnimationComponent>()
                .AddComponent<AnticipationComponent>()
                .AddComponent<Slot317HoldScatFeatureComponent>()
                .AddComponent<Slot356CashIconsComponent>()
                .AddComponent<Slot356InfoTooltipComponent>()
                .AddComponent<StartSlotPopupComponentNew>()
                .AddComponent<Slot356RespinCounterPanelComponent>()
                .AddComponent<Slot317StickyIconRendererComponent>()
                .AddComponent<DefaultSlotSwitcherInitializerComponent>()
                .AddComponent<Slot356IconsDrawOrderComponent>()
                .AddComponent<MultiEngineLandedIconComponent>()
                .AddComponent<Slot356ScatSoundComponent>()
                .AddComponent<Slot385HighlightFrameComponent>()
                .AddComponent<ConditionalRandomSlotSoundComponent>();

            #endregion
        }

        /// <summary>
        /// Supplies the social jackpot key used by AddComponentsInternal; override it in a derived
        /// builder to register a different key with the same components.
        /// </summary>
        protected virtual string SocialJackpotDependencyConstant()
        {
            // Default key for slot 385 itself.
            return "Slot385MegaJackpot";
        }
    }
}
