/*
 * Builds the components for a multi-engine slot with respins, a wheel feature, a mystery mini
 * game, coins, jackpot and free-spin popups, and scoops. One respins detector is shared by the
 * slot params, slot switcher, scoops component, event sender and respin animation. One prize-state
 * helper is shared by the wheel detector, holder factory, wheel, scoops, mini game and jackpot.
 * The config comes through the injected ISlotConfigManager and must be loaded before the
 * common-feature and additional-components steps read _config. The common-feature step also sets
 * _awaiter and _componentForUpdate, and the free-spins animation step reads the latter, so it has
 * to come later. The landing step must precede the regular, scatter and free-spins animation
 * steps.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.CheatArea;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Components.RandomFeature;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.ReSpins;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot137;
using ZALVETIA.Machines.Slot.Slot.Slot137.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot151.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot174.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot177.BigMegaWin;
using ZALVETIA.Machines.Slot.Slot.Slot197;
using ZALVETIA.Machines.Slot.Slot.Slot197.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot197.Minigame;
using ZALVETIA.Machines.Slot.Slot.Slot197.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot197.Scoops;
using ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature;
using Evtero;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot197Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// One detector instance shared by every respin-aware component built here and by the slot
        /// params.
        /// </summary>
        private readonly IActivityReSpinDetector _detector = new ReSpinsActivityEngineDetector();
        private readonly ISlotConfigManager _slotConfigManager;
        private Slot197Config _config;

        /// <summary>
        /// One helper instance shared by the wheel, scoops, mini game and jackpot components.
        /// </summary>
        private readonly Slot197PrizeStateHelper _helper = new Slot197PrizeStateHelper();
        private BaseLandingAnimationComponent[] _landingAnimators;
        /// <summary>
        /// Set to the mystery mini game component inside BuildRandomFeatureConfig; the coins,
        /// free-spins and jackpot components receive it.
        /// </summary>
        private IAutoPlayGameAwaiter _awaiter;
        /// <summary>
        /// Set to the scoops component in BuildCommonFeatureComponent and handed to the respin
        /// animation.
        /// </summary>
        private IUpdatableComponent _componentForUpdate;

        public Slot197Builder(ISlotConfigManager slotConfigManager)
        {
            _slotConfigManager = slotConfigManager;
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create(
                    () => new Slot197SlotParams(_detector)
                );
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            // Loaded through the injected config manager rather than the base class loader.
            _config = _slotConfigManager.LoadCustomConfig<Slot197Config>(subGameId);
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildBonusGameComponent()
        {
        }

        protected override void BuildScaleComponent()
        {
            // Offset (-15, 10) with a uniform 1.05 scale.
            _components.Add(new ScaleComponent(new Vector2D(-15, 10), new Vector2D(1.05f, 1.05f)));
        }

        protected override void BuildMegaBigWinComponents()
        {
            _components.Add(new Slot177BigWinComponent());
            _components.Add(new Slot177MegaWinComponent());
        }
        
        /// <summary>
        /// Builds the experience component first and then the event senders, both overridden below.
        /// </summary>
        protected override void BuildExperienceAndEvenSendersComponents()
        {
            BuildExperienceComponent();
            BuildEventSenders();
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new Shared.Slot.MultiEngine.MultiEngineReelEngineComponent(true));
            _components.Add(new MultiEngineDefaultReelEngineComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new Slot197IconEnumeratorComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new IconModelComponentWithoutRecreation());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new Slot197GameStateMachineComponent());
        }

        public override void BuildReelsTouchAreaComponent()
        {
            // The touch area is created with the argument 0.
            _components.Add(new AnimEngineReelsTouchAreaComponent(0));
        }

        protected override void BuildCommonFeatureComponent()
        {
            _components.Add(new Slot197SlotSwitcherComponent(_detector));

            // Besides returning the config, this call adds four feature components to _components
            // and assigns _awaiter, so it must come before the jackpot component below, which
            // takes _awaiter.
            var randomFeatureConfig = BuildRandomFeatureConfig();

            var stateGenerator = new Slot197WheelFeatureDetector(randomFeatureConfig, _helper);
            var controller = new RandomFeatureStateController<IWheelFeatureItem>();

            // The holder factory is both kept in the list and passed to the wheel component.
            var holderFactory = new Slot197WheelFeatureHolderFactory(randomFeatureConfig, _helper);
            _components.Add(holderFactory);

            // The request helper is shared between the wheel component and the update-response
            // component.
            var requestHelper = new Slot197RequestHelperComponent();
            _components.Add(requestHelper);

            var scoopsComponent = new Slot197ScoopsComponent(_helper, _config, _detector);
            _componentForUpdate = scoopsComponent;
            // Inserting at index 0 puts the scoops component ahead of every component added so
            // far, including those from earlier steps.
            _components.Insert(0, scoopsComponent);

            // Inserted at index 1, the wheel component sits directly after the scoops component.
            // It is built from the random-feature config, detector, controller, holder factory,
            // request helper and shared helper.
            _components.Insert(1, new Slot197WheelFeatureComponent(randomFeatureConfig, stateGenerator, controller, holderFactory, requestHelper, _helper));

            // Receives the mini game as awaiter, which is non-null here because
            // BuildRandomFeatureConfig ran earlier in this method.
            _components.Add(new Slot197JackpotComponent(new Slot197JackpotPanelHelper(), _awaiter, _helper));
            _components.Add(new Slot197UpdateResponseComponent(requestHelper));
        }

        /// <summary>
        /// No base.BuildAdditionalComponents call, so only the components listed here are added in
        /// this step.
        /// </summary>
        protected override void BuildAdditionalComponents()
        {
            _components.Add(new Slot151TooltipComponent());
            _components.Add(new Slot197InfoPanelComponent());
            _components.Add(new Slot197CustomBackgroundComponent());
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            // Reads LuckyProbability from _config, so a missing config would throw here.
            _components.Add(new Slot197LuckyComponent(_config.LuckyProbability, "lucky"));
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new Slot137SoundComponent("reels_spin_0", "reels_spin_0", "respin_background"));
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new Slot197FooterComponent();
        }

        public override IProviderFactory BuildResponseProviderFactory()
        {
            return new NetAPIProviderFactory();
        }

        protected override void BuildLandingAnimators()
        {
            // Landing and anticipation animations apply to the icon ids in
            // Slot197Constants.IcecreamIconIds.
            _components.Add(new LandedIconComponent(Slot197Constants.IcecreamIconIds, "anim", "anticipation"));

            // A single animator is created with the array {0} and the same icecream icon ids
            // copied into an array.
            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseLandingAnimationComponent(new[] { 0 }, false, Slot197Constants.IcecreamIconIds.ToArray()),
            };

            _components.Add(new AfterStopDelayComponent(new ILandingAnimator[][] { _landingAnimators }));
            _components.AddRange(_landingAnimators);
        }

        /// <summary>
        /// Replaces the base event senders with three: the respin-aware sender, the footer sender
        /// and the popup sender.
        /// </summary>
        protected override void BuildEventSenders()
        {
            _components.Add(new Slot197EventSender(_detector));
            _components.Add(new Slot137FooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot197RegularSpinAnimationComponent(_landingAnimators));
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot174ScatterAnimationComponent(_landingAnimators));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            // Passes _componentForUpdate, which stays null unless BuildCommonFeatureComponent has
            // already run.
            _components.Add(new Slot197ReSpinAnimationComponent(_landingAnimators, _detector, _componentForUpdate));
        }

        protected override void BuildExperienceComponent()
        {
            _components.Add(new RespinExperienceComponent());
        }

        private RandomFeatureConfig<IWheelFeatureItem> BuildRandomFeatureConfig()
        {
            // Each feature component is added to _components and wrapped in a mapping, giving the
            // order mini game, coins, jackpot, free spins.
            var list = new List<RandomFeatureIconMapping<IWheelFeatureItem>>();

            var miniGameComponent = new Slot197MysteryMiniGameComponent(_config.AutoPlayGame, _helper);
            var miniGameMapping = new RandomFeatureIconMapping<IWheelFeatureItem>(miniGameComponent);
            // Assigned before the coins and free-spins components are created, so both receive the
            // mini game as their awaiter.
            _awaiter = miniGameComponent;
            _components.Add(miniGameComponent);
            list.Add(miniGameMapping);

            var coinsComponent = new Slot197CoinsPopupComponent(_awaiter);
            var coinsMapping = new RandomFeatureIconMapping<IWheelFeatureItem>(coinsComponent);
            _components.Add(coinsComponent);
            list.Add(coinsMapping);

            var jackpotComponent = new Slot197JackpotPopupComponent();
            var jackpotMapping = new RandomFeatureIconMapping<IWheelFeatureItem>(jackpotComponent);
            _components.Add(jackpotComponent);
            list.Add(jackpotMapping);

            var freeSpinsComponent = new Slot197FreeSpinsComponent(_awaiter);
            var freeSpinsMapping = new RandomFeatureIconMapping<IWheelFeatureItem>(freeSpinsComponent);
            _components.Add(freeSpinsComponent);
            list.Add(freeSpinsMapping);

            // Only the two durations come from the config; the checksum, feature id, item count
            // and move offset are fixed values.
            return new RandomFeatureConfig<IWheelFeatureItem>(
                iconChecksum: 6,
                featureId: 1,
                itemsCount: 5,
                prizeMoveDuration: _config.PrizeMoveDuration,
                prizeAnimDuration: _config.PrizeAnimDuration,
                moveOffset: 10,
                iconMapping: list);
        }
    }
}
