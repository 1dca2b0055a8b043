/*
 * Assembles the component list for one multi-engine slot machine, and the non-generic wrapper
 * fixes its module to Slot370BuilderModule. After the base defaults, it removes three shared
 * components and adds the reel engine. It places the machine's wheel component with InsertAfter
 * against the scene provider decorator. It then adds popups, a win-line action provider, and
 * landing, anticipation, background, win animation, indicator and sound components. The jackpot
 * components come in a separate final call.
 */
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SoundsComponents;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot370.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot370.Background;
using ZALVETIA.Machines.Slot.Slot.Slot370.Modules;
using ZALVETIA.Machines.Slot.Slot.Slot370.Wheel;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot370Builder : Slot370Builder<Slot370BuilderModule>
    {
        public Slot370Builder(SlotBootstrapper bootstrapper) : base(bootstrapper) { }
    }

    public class Slot370Builder<T> : MultiEngineGameStateMachineIocBuilder<T>
        where T : Slot370BuilderModule, new()
    {
        public Slot370Builder(SlotBootstrapper bootstrapper) : base(bootstrapper) { }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();
            Bootstrapper.RemoveComponent<CommonWildActivatorComponent>()
                    .RemoveComponent<AnticipatorsActivatorComponent>()
                    .RemoveComponent<StartBonusComponent>();
            // This method does not add SlotSceneProviderDecoratorComponent itself, so the wheel's
            // position depends on where that decorator was already registered.
            Bootstrapper.AddComponent<MultiEngineDefaultReelEngineComponent>(0)
                .InsertAfter<Slot370WheelComponent, ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators.SlotSceneProviderDecoratorComponent>()
                    ;

            Bootstrapper.AddComponent<OutOfCoinsComponent>()
                    .AddComponent<PaytablePopupComponent>()
                    .AddComponent<Slot370RegularWinLineActionProvider>()
                    .AddComponent<StartSlotComponent>()
                    .AddComponent<InfoTooltipComponent>()
                    .AddComponent<LandedIconComponent>()
                    .InsertAfter<CompositeLandingAnimatorComponent, LandedIconComponent>()
                    .AddComponent<AnticipationComponent>()
                    .AddComponent<MultiEngineIconsDrawOrderComponent>()
                    .AddComponent<AfterStopDelayComponent>()
                    .AddComponent<Slot370CustomBackgroundComponent>()
                    .AddComponent<ZALVETIA.Machines.Slot.SlotCommon.TotalWinAnimationComponentNew>()
                    .AddComponent<CustomFreeSpinsIndicatorComponent>()
                    .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                    .AddComponent<RandomSlotSoundsComponent>()
                    .AddComponent<ConditionalWelcomeSoundComponent>()
                ;

            // ConfigureMaasComponents comes last, after the default, common social and
            // Slot370MegaJackpot social jackpot components.
            Bootstrapper.AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents(jackpotInfoName: "Slot370MegaJackpot")
                .ConfigureMaasComponents()
                ;
        }
    }
}
