/*
 * Assembles the components of one slot game on DynamicNoWinLinesGameStateMachineBuilder, using a
 * per-sub-game Slot151Config and a single Slot151Params instance. That params object is created
 * with the builder. GetSlotParameters returns it, the free spin multiplier component receives it,
 * and its ScatterIconsIds feed the landed icon component. The free spins selector and jackpot
 * panel receive whatever _slotConfig holds when they are built, so BuildCustomGameConfig should
 * run before BuildAdditionalComponents. The landing animator array built in BuildLandingAnimators
 * goes to the regular and scatter animation components.
 */
namespace ZALVETIA.Machines.Slot.Factory.Components
{
    using ZALVETIA.Common.UI;
    using ZALVETIA.Machines.Shared;
    using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
    using ZALVETIA.Machines.Slot.Components.LandingAnimator;
    using ZALVETIA.Machines.Slot.ExtraWinsComponents;
    using ZALVETIA.Machines.Slot.FeatureBlast;
    using ZALVETIA.Machines.Slot.Footer;
    using ZALVETIA.Machines.Slot.Slot.Slot151;
    using ZALVETIA.Machines.Slot.Slot.Slot151.Animations;
    using ZALVETIA.Machines.Slot.Slot.Slot151.Config;
    using ZALVETIA.Machines.Slot.Slot.Slot151.Jackpot;
    using ZALVETIA.Machines.Slot.SlotCommon;

    public class Slot151Builder : DynamicNoWinLinesGameStateMachineBuilder
    {
        private Slot151Config _slotConfig;

        private readonly ISlotConfigManager _slotConfigManager;

        /// <summary>
        /// This field is null until BuildLandingAnimators assigns it. The regular and scatter
        /// builders pass its current value.
        /// </summary>
        private BaseLandingAnimationComponent[] _commonLandingAnimators;

        /// <summary>
        /// The instance is created once per builder, so every GetSlotParameters call and every
        /// component given _slotParams sees the same object.
        /// </summary>
        private readonly Slot151Params _slotParams = new Slot151Params();

        public Slot151Builder(ISlotConfigManager slotConfigManager)
        {
            this._slotConfigManager = slotConfigManager;
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            this._slotConfig = this._slotConfigManager.LoadCustomConfig<Slot151Config>(subGameId);
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return this._slotParams;
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            this._components.Add(new Slot151RegularSpinAnimationComponent(this._commonLandingAnimators));
        }

        protected override void BuildScatterAnimationComponent()
        {
            this._components.Add(new Slot151ScatterAnimationComponent(this._commonLandingAnimators));
        }

        /// <summary>
        /// The empty override means the base class's wild activator component is never added for
        /// this game.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }

        /// <summary>
        /// The base version is not called, so only the components listed here are added in this
        /// step.
        /// </summary>
        protected override void BuildAdditionalComponents()
        {
            this._components.Add(new TotalWinAnimationComponent(this.FooterComponent));
            // The selector, and the jackpot panel below, get null if BuildCustomGameConfig has not
            // run before this step.
            this._components.Add(new Slot151FreeSpinsSelectorComponent(this._slotConfig));

            // The multiplier component is given the shared params object rather than a copy, so it
            // sees the same instance that GetSlotParameters returns.
            this._components.Add(new Slot151FreeSpinMultiplierComponent(this._slotParams));

            this._components.Add(new Slot151JackpotPanelComponent(this._slotConfig, new Slot151JackpotPanelHelper()));
            this._components.Add(new Slot151FreeSpinsBackgroundComponent());

            this._components.Add(new Slot151TooltipComponent());

            this._components.Add(new AlternativeAutoSpinsSoundComponent());
            this._components.Add(new RandomSlotSoundsComponent());
            this._components.Add(new WelcomeSoundComponent());
        }

        protected override void BuildLandingAnimators()
        {
            this._components.Add(
                new LandedIconComponent(
                    this._slotParams.ScatterIconsIds,
                    Slot151Constants.Leopard,
                    Slot151Constants.ScatterJackpotWild));

            // There is a single conditional animator, keyed only on
            // Slot151Constants.EggsDragonsMajorMysteryIndex.
            this._commonLandingAnimators = new BaseLandingAnimationComponent[]
                                               {
                                                   new BaseSingleLandingAnimationComponent
                                                       <ConditionalLandingAnimator>(
                                                       false,
                                                       Slot151Constants.EggsDragonsMajorMysteryIndex)
                                               };

            // The delay component is added before the animators, and it receives them wrapped in a
            // one-element array of arrays.
            this._components.Add(new AfterStopDelayComponent(new[] { this._commonLandingAnimators }));
            this._components.AddRange(this._commonLandingAnimators);
        }

        public override void BuildIconModelComponent()
        {
            this._components.Add(new RightIconModelComponent());
        }

        protected override void BuildMegaBigWinComponents()
        {
            this._components.Add(new CustomExtraWinComponent("slot/popups/bigwin/scene.object", "show", "slot/popups/megawin/scene.object", "show"));
        }

        protected override void BuildReelEngineComponent()
        {
            this._components.Add(new ReelEngineComponent());
        }

        /// <summary>
        /// The feature blast panel is added in the common feature step rather than with the
        /// additional components.
        /// </summary>
        protected override void BuildCommonFeatureComponent()
        {
            this._components.Add(new FeatureBlastPanelComponent());
        }
    }
}
