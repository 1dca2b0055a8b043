/*
 * Assembles the component set for game 182 on DynamicGameStateMachineBuilder, with each override
 * appending to _components. The config loaded by BuildCustomGameConfig feeds the flying-bugs wild
 * component and the response provider factory. It must therefore be loaded before
 * BuildCommonFeatureComponent and BuildResponseProviderFactory. One landing animator, built in
 * BuildLandingAnimators, is shared by the regular, scatter, free-spin and bonus animation
 * components, and they get null if they are built before it. The footer made by
 * BuildFooterComponent is read by the game-logic listener and by the total-win animation.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot182.Response;
using ZALVETIA.Machines.Slot.Slot.Slot102;
using ZALVETIA.Machines.Slot.Slot.Slot182;
using ZALVETIA.Machines.Slot.Slot.Slot182.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot182.Bugs;
using ZALVETIA.Machines.Slot.Slot.Slot182.ChangeBet;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot182;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot182Builder : DynamicGameStateMachineBuilder
    {
        private Slot182Config _slotConfig;
        private readonly ISlotConfigManager _slotConfigManager;
        private BaseLandingAnimationComponent[] _landingAnimators;

        public Slot182Builder(ISlotConfigManager slotConfigManager)
        {
            _slotConfigManager = slotConfigManager;
        }

        public override ZALVETIA.Machines.Slot.SlotCommon.IGraphicsSlotParams GetSlotParameters()
        {
            return new Slot182SlotParams();
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            _slotConfig = _slotConfigManager.LoadCustomConfig<Slot182Config>(subGameId);
        }

        /// <summary>
        /// Overridden with an empty body, so no wild activator component is added in this step.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {

        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }

        protected override void BuildCommonFeatureComponent()
        {
            // The flying-bugs wild reads _slotConfig, so BuildCustomGameConfig must have run
            // before this step.
            _components.Add(new Slot182FlyingBugsWildComponent(_slotConfig));
            _components.Add(new FreeSpinsAfterBonusComponent());
            _components.Add(new Slot182FeatureBlastPanelComponent());
        }

        protected override void BuildGameLogicComponentListener()
        {
            // Reads base.FooterComponent when constructed, so the footer must exist before this
            // step.
            _components.Add(new Slot182GameLogicComponent(base.FooterComponent));
        }

        protected override void BuildLandingAnimators()
        {
            _components.Add(new LandedIconComponent(Slot.Slot182.Slot182Constants.ScatterIconIds, "anim", "anticipation"));
            // A single animator covers every anticipation icon id, copied into an array.
            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseSingleLandingAnimationComponent<ConditionalLandingAnimator>(false,
                    Slot.Slot182.Slot182Constants.AnticipationIconIds.ToArray())
            };
            // The delay component holds the same one-element array that the four animation
            // components receive.
            _components.Add(
                new AfterStopDelayComponent(new ILandingAnimator[][] {
                    _landingAnimators
                }));
            _components.AddRange(_landingAnimators);
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot182RegularSpinAnimationComponent(_landingAnimators));
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot182ScatterAnimationComponent(_landingAnimators));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Slot182FreeSpinAnimationComponent(_landingAnimators));
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new Slot182BonusAnimationComponent(_landingAnimators));
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new ZALVETIA.Machines.Slot.SlotCommon.RightIconModelComponent());
        }

        public override IProviderFactory BuildResponseProviderFactory()
        {
            // The factory is built from the loaded config and gets null if BuildCustomGameConfig
            // has not run yet.
            return new Slot182ResponseProviderFactory(_slotConfig);
        }

        protected override void BuildAdditionalComponents()
        {
            // base.BuildAdditionalComponents is not called, so the base implementation does not
            // run from this override; the total-win animation is added here instead of in
            // BuildExperienceAndEvenSendersComponents.
            _components.Add(new ZALVETIA.Machines.Slot.SlotCommon.TotalWinAnimationComponent(base.FooterComponent));
            // The same UpperIconIds collection is passed as both arguments.
            _components.Add(new DefaultIconsDrawOrderComponent(Slot.Slot182.Slot182Constants.UpperIconIds, Slot.Slot182.Slot182Constants.UpperIconIds));
            _components.Add(new CustomBackgroundComponent("fs_bg", "default", "show", "respin"));
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(new AlternativeFreeSpinsBgSoundComponent("reels_spin_0"));
        }

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new StateMachineStartBonusComponent(true));
        }
    }
}
