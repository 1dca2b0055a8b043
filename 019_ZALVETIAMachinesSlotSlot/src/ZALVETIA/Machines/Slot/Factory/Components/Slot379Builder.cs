/*
 * Assembles the Slot379 component list directly on the multi-engine state-machine builder, with
 * Slot379MaasBuilderModule as its module. AddComponentsInternal runs the base setup and removes
 * three default components. It then adds a long chain that mixes shared components, components
 * reused from other machines, and Slot379-specific album, reel-view and total-win components. It
 * finishes by registering the default and common jackpot parts plus two named social jackpots,
 * mega and maxi.
 */
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot379.Features.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot379.Module;
using Slots.Common.FeatureChecker;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular;
using ZALVETIA.Machines.Shared.Slot.Components.AnimMultiReelEngine.Maas;
using ZALVETIA.Machines.Shared.Popups.StartSlot.DynamicClose.Component;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.SoundsComponents;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.AsyncCommunication.Components;
using ZALVETIA.Machines.Slot.Slot.Slot379.Features.LevelExperience;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot379.Features.ViewReels;
using ZALVETIA.Machines.Slot.Slot.Slot379.Features.Album.Component;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot379Builder : MultiEngineGameStateMachineIocBuilder<Slot379MaasBuilderModule>
    {
        public Slot379Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            // Runs first so the removals and the replacement below find the base components in
            // place.
            base.AddComponentsInternal();

            // Drops three default components from the base setup; the Slot376 and Slot383 builders
            // remove the same three.
            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<StartBonusComponent>();

            // LandedIconComponent is added before InsertAfter because that call positions
            // CompositeLandingAnimatorComponent relative to it. Near the end, ReplaceComponent
            // swaps the base LevelExperienceComponent for the Slot379 version instead of adding a
            // second one. ConfigureMaasComponents closes the chain, after every component above
            // has been registered.
            Bootstrapper
                .AddComponent<MaasAnimMultiReelEngineComponent>()
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<StartSlotComponent>()
                .AddComponent<LandedIconComponent>()
                .InsertAfter<CompositeLandingAnimatorComponent, LandedIconComponent>()
                .AddComponent<DynamicStartSlotTooltipComponent>()
                .AddComponent<AnticipationComponent>()
                .AddComponent<MultiEngineIconsDrawOrderComponent>()
                .AddComponent<AfterStopDelayComponent>()
                .AddComponent<CustomBackgroundComponent>()
                .AddComponent<Slot379TotalWinAnimationComponentNew>()
                .AddComponent<CustomFreeSpinsIndicatorComponent>()
                .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                .AddComponent<RandomSlotSoundsComponent>()
                .AddComponent<ConditionalWelcomeSoundComponent>()
                .AddComponent<Slot311FakeReelsInitGameUpdateComponent>()
                .AddComponent<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .AddComponent<Slot355MysteryIconUpdateAfterSpinComponent>()
                .AddComponent<Slot355MysteryIconUpdateBeforeSpinComponent>()
                .AddComponent<Slot379InitGameViewReelsSetterComponent>()
                .AddComponent<Slot379AlbumComponent>()
                .AddComponent<Slot379AlbumInitWatermarksComponent>()
                .ReplaceComponent<LevelExperienceComponent, Slot379LevelExperienceComponent>()
                .ConfigureMaasComponents();

            // Registers two social jackpots under different names, after the default and common
            // jackpot parts; unlike Slot376 there is no virtual hook, so both names are fixed
            // here.
            Bootstrapper
                .AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents("Slot379MegaJackpot")
                .AddSocialJackpotComponents("Slot379MaxiJackpot");
        }
    }
}
