/*
 * Assembles the component set for game 177 on top of DynamicGameStateMachineBuilder, with each
 * override appending components to _components. BuildCustomGameConfig loads the config that the
 * jackpot component and the wheel-of-fortune bonus read. It must therefore run before
 * BuildMegaBigWinComponents and BuildAdditionalComponents. BuildLandingAnimators fills the
 * animator array that the regular, scatter and free-spin animation components are given, and they
 * receive null if they are built first. The icon id lists come from Slot177Constants rather than
 * from the loaded config.
 */
using Slots.Common.Machines;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot102;
using ZALVETIA.Machines.Slot.Slot.Slot134.Scatter;
using ZALVETIA.Machines.Slot.Slot.Slot134.SubstituteWild;
using ZALVETIA.Machines.Slot.Slot.Slot164;
using ZALVETIA.Machines.Slot.Slot.Slot177;
using ZALVETIA.Machines.Slot.Slot.Slot177.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot177.BigMegaWin;
using ZALVETIA.Machines.Slot.Slot.Slot177.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot177.Scatter;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot177Builder : DynamicGameStateMachineBuilder
    {
        private Slot177Config _slotConfig;
        private readonly ISlotConfigManager _slotConfigManager;
        /// <summary>
        /// Created fresh in BuildMegaBigWinComponents and handed to the jackpot component there.
        /// </summary>
        private Slot177JackpotPanelHelper _jackpotHelper;
        private BaseLandingAnimationComponent[] _landingAnimators;

        public Slot177Builder(ISlotConfigManager slotConfigManager)
        {
            _slotConfigManager = slotConfigManager;
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Built without the loaded config, unlike the parameters in the game 174 builder.
            return new Slot177SlotParams();
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            _slotConfig = _slotConfigManager.LoadCustomConfig<Slot177Config>(subGameId);
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SymbolIconModelComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new Shared.Slot.EnvironmentComponents.ReelEngineComponent(true));
        }

        protected override void BuildWildActivatorComponent()
        {
            // Reuses the game 134 substitute-wild component as this game's wild activator.
            _components.Add(new ZALVETIA.Machines.Slot.Slot.Slot134.SubstituteWild.Slot134SubstituteWildComponent());
        }

        protected override void BuildMegaBigWinComponents()
        {
            _jackpotHelper = new Slot177JackpotPanelHelper();
            _components.Add(new Slot177JackpotComponent(_jackpotHelper, _slotConfig));
            _components.Add(new Slot177BigWinComponent());
            _components.Add(new Slot177MegaWinComponent());
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            // Reads base.FooterComponent now, so the footer has to exist before this step; the
            // total-win animation follows the base components.
            _components.Add(new TotalWinAnimationComponent(base.FooterComponent));
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            // Appended after the base additional components; building it reads _slotConfig and
            // base.EventAggregator.
            _components.Add(GetScatterSelectorComponent());
            var allIcons = Slot177Constants.LandingIconIds.ToList();
            // Both arguments refer to the one list instance built from
            // Slot177Constants.LandingIconIds.
            _components.Add(new DefaultIconsDrawOrderComponent(allIcons, allIcons));
            // "jp_icon_{0}" is a composite format string with a single placeholder.
            _components.Add(new Slot177IconOnReelComponent(13, "jp_icon_{0}"));
            _components.Add(new CustomBackgroundComponent("fs_bg", "default", "show", "respin"));
            _components.Add(new FreeSpinsAfterBonusComponent());
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(new CustomAnticipatorsReelSoundModelComponent());
            _components.Add(new AlternativeFreeSpinsBgSoundComponent("reels_spin_0"));
        }

        protected override void BuildLandingAnimators()
        {
            // Scatter icons use the shared landed-icon component and jackpot icons the
            // game-specific one, both with the same animation names.
            _components.Add(new LandedIconComponent(Slot177Constants.ScatterIconIds, "anim", "anticipation"));
            _components.Add(new Slot177LandedIconComponent(Slot177Constants.JackpotIconIds, "anim", "anticipation"));
            // Four single animators of the same type that differ only in their integer argument.
            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseSingleLandingAnimationComponent<ConditionalLandingAnimator>(false, 1),
                new BaseSingleLandingAnimationComponent<ConditionalLandingAnimator>(false, 14),
                new BaseSingleLandingAnimationComponent<ConditionalLandingAnimator>(false, 12),
                new BaseSingleLandingAnimationComponent<ConditionalLandingAnimator>(false, 13)
            };
            // The delay component gets the same array as one group, so it holds the instances that
            // AddRange appends below and that the animation components receive.
            _components.Add(
                new AfterStopDelayComponent(new ILandingAnimator[][] {
                    _landingAnimators
                }));
            _components.AddRange(_landingAnimators);
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot177RegularSpinAnimationComponent(_landingAnimators));
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot177ScatterAnimationComponent(_landingAnimators));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Slot177FreeSpinAnimationComponent(_landingAnimators));
        }

        private Slot134WheelOfFortuneComponent GetScatterSelectorComponent()
        {
            // The declared return type is the game 134 wheel component, so the game 177 component
            // assigned to it must derive from it; the bonus takes the event aggregator, the loaded
            // config and the minigame list at construction.
            return new Slot177WheelOfFortuneComponent(
                new Slot177WheelOfFortuneBonus(base.EventAggregator, _slotConfig, Slot177Constants.Minigames));
        }
    }
}
