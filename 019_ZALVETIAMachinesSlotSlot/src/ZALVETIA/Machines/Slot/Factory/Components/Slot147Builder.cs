/*
 * Assembles the components of one multi-engine slot game on top of
 * MultiEngineScaleComponentsBuilder, with settings read from a per-sub-game Slot147Config.
 * BuildCustomGameConfig must run before the mega win, free spins and additional steps, because all
 * of them read _slotConfig. The free spins step dereferences it directly and throws if it is still
 * null. BuildLandingAnimators fills the landing animator array that the regular, scatter, bonus
 * and free spins animation components all receive. The game-specific mystery, expanded wild,
 * jackpot, event sender and sound components are added next to whatever the base builder adds.
 */
namespace ZALVETIA.Machines.Slot.Factory.Components
{
    using System.Collections.Generic;
    using ZALVETIA.Common.UI;
    using ZALVETIA.Machines.Shared;
    using ZALVETIA.Machines.Shared.Slot.MultiEngine;
    using ZALVETIA.Machines.Slot.Components.JackpotTooltip;
    using ZALVETIA.Machines.Slot.Components.LandingAnimator;
    using ZALVETIA.Machines.Slot.ExtraWinsComponents;
    using ZALVETIA.Machines.Slot.Footer;
    using ZALVETIA.Machines.Slot.MultiEngine;
    using ZALVETIA.Machines.Slot.Slot.Slot147;
    using ZALVETIA.Machines.Slot.Slot.Slot147.Animations;
    using ZALVETIA.Machines.Slot.Slot.Slot147.Jackpot;
    using ZALVETIA.Machines.Slot.Slot.Slot147.LandingAnimators;
    using ZALVETIA.Machines.Slot.SlotCommon;

    public class Slot147Builder : MultiEngineScaleComponentsBuilder
    {
        /// <summary>
        /// This field is null until BuildCustomGameConfig loads it. Components built earlier
        /// receive null.
        /// </summary>
        private Slot147Config _slotConfig;

        private readonly ISlotConfigManager _slotConfigManager;

        private BaseLandingAnimationComponent[] _landingAnimators;

        public Slot147Builder(ISlotConfigManager slotConfigManager)
        {
            this._slotConfigManager = slotConfigManager;
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // The lambda builds a new Slot147SlotParams whenever the factory invokes it. The
            // builder keeps no reference to the result.
            return PostConstructionFactory.Create(
                () =>
                    {
                        var result = new Slot147SlotParams();

                        return result;
                    });
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            // The config is loaded per sub-game id, so the same builder class serves different
            // sub-games with different settings.
            this._slotConfig = this._slotConfigManager.LoadCustomConfig<Slot147Config>(subGameId);
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }

        public override void BuildIconModelComponent()
        {
            this._components.Add(new IconModelComponentWithoutRecreation());
        }

        protected override void BuildReelEngineComponent()
        {
            this._components.Add(new MultiEngineReelEngineComponent(true));
        }

        protected override void BuildEventSenders()
        {
            this._components.Add(new Slot147FooterEventSenderCopmonent());
            this._components.Add(new Slot147PopupEventSenderComponent());
        }

        protected override void BuildMegaBigWinComponents()
        {
            this._components.Add(new Slot147MysterySymbolComponent());
            this._components.Add(new Slot147ExpandedWildComponent());
            this._components.Add(new Slot147JackpotComponent(4, this._slotConfig));
            // Because base is called last, the mystery, expanded wild and jackpot components sit
            // in the list ahead of the components the base version adds.
            base.BuildMegaBigWinComponents();
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            this._components.Add(new StartSlotPopupComponent("start", "slot/popups/start-slot/scene.object"));
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            this._components.Add(new Slot147RegularSpinAnimationComponent(this._landingAnimators));
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            this._components.Add(new Slot147BonusAnimationComponent(this._landingAnimators));
        }

        protected override void BuildScatterAnimationComponent()
        {
            this._components.Add(new Slot147ScatterAnimationComponent(this._landingAnimators));
        }

        /// <summary>
        /// Its good fortune, added with its free spins' animation, wraps the spin animations' stops (the bonus stop's too): the
        /// bonus animation goes before it.
        /// </summary>
        protected override void BuildSpinAnimationComponents()
        {
            // Every one of these steps passes _landingAnimators to its component, so
            // BuildLandingAnimators has to run before this method or they all receive null.
            this.BuildRegularSpinAnimationComponent();
            this.BuildScatterAnimationComponent();
            this.BuildBonusSpinAnimationComponent();
            this.BuildFreeSpinsAnimationComponent();
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            this._components.Add(new Slot147FreeSpinsAnimationComponent(this._landingAnimators));
            // GoodFortuneProbability is read directly from _slotConfig, so this line throws a
            // NullReferenceException if BuildCustomGameConfig has not run yet.
            this._components.Add(new Slot147GoodFortuneComponent(this._slotConfig.GoodFortuneProbability, this._slotConfig.GoodFortuneMinimalWinMultiplier));
        }

        protected override void BuildLandingAnimators()
        {
            // The watched icons are the literal indexes 0 and 1 plus the scatter, jackpot and
            // three good-fortune ids, which are the same ids the parametric animators below react
            // to.
            this._components.Add(
                new Slot147LandedIconComponent(
                    new List<int>
                        {
                            0,
                            1,
                            Slot147Constants.ScatterIconIndex,
                            Slot147Constants.JackpotIconIndex,
                            Slot147Constants.GoodFortuneWinId,
                            Slot147Constants.GoodFortuneJackpotWinId,
                            Slot147Constants.GoodFortuneJackpotMinorWinId
                        },
                    Slot147Constants.Leopard,
                    Slot147Constants.WildReel,
                    Slot147Constants.ScatterJackpotJackpotJackpot));

            // There are three animators: one for the scatter icon, one for the jackpot icon and
            // one for the three good-fortune ids. The jackpot entry passes true and a null array
            // where the other two pass false and a five-entry array.
            this._landingAnimators = new BaseLandingAnimationComponent[]
                                         {
                                             new ParametricLandingAnimationComponent
                                                 <ParametricLandingAnimator>(
                                                 0,
                                                 false,
                                                 3,
                                                 new[] { 0, 1, 1, 1, 0 },
                                                 new[] { Slot147Constants.ScatterIconIndex }),
                                             new ParametricLandingAnimationComponent
                                                 <ParametricLandingAnimator>(
                                                 0,
                                                 true,
                                                 1,
                                                 null,
                                                 new[] { Slot147Constants.JackpotIconIndex }),

                                             new ParametricLandingAnimationComponent
                                                 <ParametricLandingAnimator>(
                                                 0,
                                                 false,
                                                 2,
                                                 new[] { 1, 0, 0, 0, 1 },
                                                 new[]
                                                     {
                                                         Slot147Constants.GoodFortuneWinId,
                                                         Slot147Constants.GoodFortuneJackpotWinId,
                                                         Slot147Constants.GoodFortuneJackpotMinorWinId
                                                     })
                                         };

            // The delay component is added before the animators here, which is the reverse of the
            // order Slot146Builder uses.
            this._components.Add(new AfterStopDelayComponent(new[] { this._landingAnimators }));
            this._components.AddRange(this._landingAnimators);
        }

        protected override void BuildAdditionalComponents()
        {
            // The base version runs first, so its components come before the ones added below.
            base.BuildAdditionalComponents();
            this._components.Add(new TotalWinAnimationComponent(this.FooterComponent));
            // The draw order component receives the fixed icon id list 1, 19, 23.
            this._components.Add(new MultiEngineIconsDrawOrderComponent(
                                     new List<int>
                                         {
                                             1,
                                             19,
                                             23
                                         }));
            this._components.Add(new Slot147SoundComponent("free_spins_fs", "reels_spin"));

            this._components.Add(new JackpotTooltipComponent("btn_jackpot"));
            this._components.Add(new AdditionalFreeSpinsBgComponent());

            // The floating text component takes whatever _slotConfig holds at this point, which is
            // null if the config was not loaded first.
            this._components.Add(new Slot147FloatingTextComponent(this._slotConfig));
        }
    }
}
