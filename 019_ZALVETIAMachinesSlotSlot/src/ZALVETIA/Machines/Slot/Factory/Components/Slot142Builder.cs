/*
 * Builds the component list for a multi-engine slot whose jackpot reads a per-subgame config
 * loaded through the injected config manager. BuildCustomGameConfig must run before
 * BuildAdditionalComponents, which passes _slotConfig to the jackpot component.
 * BuildLandingAnimators must run before the scatter, bonus, regular and free-spin animation steps,
 * because each one stores the animator array when it is constructed.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.JackpotTooltip;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Slot.Slot142;
using ZALVETIA.Machines.Slot.Slot.Slot142.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot142.LandingAnimators;
using ZALVETIA.Machines.Slot.Slot.Slot142.RandomWild;
using ZALVETIA.Machines.Slot.Slot.Slot125.Config;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot142Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Loaded as a Slot125Config in BuildCustomGameConfig and stored through the jackpot-config
        /// type; it stays null until that step runs.
        /// </summary>
        private Slot125JackpotConfig _slotConfig;

        private readonly ISlotConfigManager _slotConfigManager;
        private BaseLandingAnimationComponent[] _landingAnimators;

        public Slot142Builder(ISlotConfigManager slotConfigManager)
        {
            // The manager is kept only so that BuildCustomGameConfig can load the config for a
            // given subgame id.
            this._slotConfigManager = slotConfigManager;
        }

        protected override void BuildWildActivatorComponent()
        {
            //None
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create(() => new Slot142SlotParams());
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            _slotConfig = _slotConfigManager.LoadCustomConfig<Slot125Config>(subGameId);
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new IconModelComponentWithoutRecreation());
        }

        protected override void BuildReelEngineComponent()
        {
            // Allows a second wild on each engine.
            _components.Add(new MultiEngineReelEngineComponent(allowSecondWildPerEngine:true));
        }

        protected override void BuildMegaBigWinComponents()
        {
            // The random-wild component is added in the extra-win step, ahead of the big and mega
            // win popup component.
            _components.Add(new Slot142RandomWildComponent(new Slot142IconReplaceRule()));
            _components.Add(new CustomExtraWinComponent("slot/popups/bigwin/scene.object", "show", "slot/popups/megawin/scene.object", "show", 0.5f));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotPopupComponent("start", "slot/popups/start-slot/scene.object"));
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot142RegularSpinAnimationComponent(_landingAnimators));
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new Slot142BonusAnimationComponent(_landingAnimators));
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot142ScatterAnimationComponent(_landingAnimators));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Slot142FreeSpinsAnimationComponent(_landingAnimators));
        }

        protected override void BuildLandingAnimators()
        {
            // The landed-icon ids are exactly the union of the id pairs passed to the two
            // animators below (1 and 14 for scatter, 0 and 13 for bonus), so adding an animator
            // means extending this list as well.
            _components.Add(new LandedIconComponent(new List<int> { 0, 13, 1, 14 }, "anim", "anticipation"));
            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseLandingAnimationComponent<Slot142ScatterLandingAnimator>(0, false, 1, 14),
                new BaseLandingAnimationComponent<Slot142BonusLandingAnimator>(0, false, 0, 13)
            };
            // The same array is used by the after-stop delay, the component list and the animation
            // components.
            _components.Add(new AfterStopDelayComponent(new ILandingAnimator[][] { _landingAnimators }));
            _components.AddRange(_landingAnimators);
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            _components.Add(new MultiEngineIconsDrawOrderComponent(new List<int>() { 1, 14, 26 }));
            // Passes the config loaded in BuildCustomGameConfig; if that step has not run, the
            // jackpot component receives null.
            _components.Add(new Slot142JackpotComponent(4, _slotConfig));
            _components.Add(new AlternativeAutoSpinsSoundComponent("free_spins_fs", "reels_spin"));
            _components.Add(new JackpotTooltipComponent("btn_jackpot"));
            _components.Add(new AdditionalFreeSpinsBgComponent());
        }
    }
}
