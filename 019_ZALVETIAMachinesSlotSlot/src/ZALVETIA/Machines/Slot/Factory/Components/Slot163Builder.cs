/*
 * Assembles the components for slot 163 on the multi-engine builder, driven by a Slot163Config
 * loaded through the injected ISlotConfigManager. The config supplies icon ids and progressive id
 * lists to the landing animator, draw-order, jackpot and chest components, so
 * BuildCustomGameConfig has to run before those steps. BuildBonusGameComponent creates the shared
 * request helper that the chest and monster book components later receive. BuildLandingAnimators
 * creates the animator array shared by the four spin, scatter and free-spin animation components.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot142.LandingAnimators;
using ZALVETIA.Machines.Slot.Slot.Slot153;
using ZALVETIA.Machines.Slot.Slot.Slot153.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot163;
using ZALVETIA.Machines.Slot.Slot.Slot163.ProgressiveChest;
using ZALVETIA.Machines.Slot.Slot.Slot163.StateMachine;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot163;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.StateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;

using ZALVETIA.Machines.Slot.Slot.Slot163.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot163.RandomWild;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Slot.Common.Denomination;
using ZALVETIA.Machines.Slot.Slot.Slot163.MonsterBook;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot163Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Null until BuildCustomGameConfig runs; steps that read Icons or Progressive from it
        /// would throw a NullReferenceException if called first.
        /// </summary>
        private Slot163Config _slotConfig;
        /// <summary>
        /// Set in BuildBonusGameComponent and reused by the start bonus, progressive chest and
        /// monster book components, so all three hold the same helper instance.
        /// </summary>
        private Slot163RequestHelperComponent _requestHelper;

        /// <summary>
        /// Created once in the constructor and read only by the progressive chest component.
        /// </summary>
        private readonly IDenominationHelper _denominationHelper;

        /// <summary>
        /// Filled in BuildLandingAnimators with one scatter and one wild animator; every animation
        /// step in this class passes this same array.
        /// </summary>
        private BaseLandingAnimationComponent[] _landingAnimators;

        private readonly ISlotConfigManager _slotConfigManager;

        public Slot163Builder(ISlotConfigManager slotConfigManager)
        {
            _slotConfigManager = slotConfigManager;
            _denominationHelper = new Slot163DenominationHelper();
        }

        protected override void BuildWildActivatorComponent()
        {
        }
        
        protected override void BuildStartSlotAnimationComponent()
        {
        }


        public override IGraphicsSlotParams GetSlotParameters()
        {
            // The lambda reads _slotConfig when it is invoked, not when this method is called, so
            // it sees whatever config is loaded at that moment.
            return PostConstructionFactory.Create<Slot163SlotParams>(() => new Slot163SlotParams(_slotConfig));
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            _slotConfig = _slotConfigManager.LoadCustomConfig<Slot163Config>(subGameId);
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new CustomMultiEngineGameStateMachineComponent<Slot163GameStateMachine<SpinResponse>>(-1));
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }
        
        protected override void BuildBonusGameComponent()
        {
            // The assignment inside Add both stores the helper in the field and registers it, so
            // it is in the list before the start bonus component that uses it.
            _components.Add(_requestHelper = new Slot163RequestHelperComponent());
            _components.Add(new Slot163StartBonusComponent(_requestHelper, true));
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new IconModelComponentWithoutRecreation());
        }
        
        protected override void BuildReelEngineComponent() {
            _components.Add(new MultiEngineReelEngineComponent(true));
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new Slot153PopupEventSenderComponent());
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot163RegularSpinAnimationComponent(_landingAnimators));
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new Slot163BonusAnimationComponent(_landingAnimators));
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot163ScatterAnimationComponent(_landingAnimators));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Slot163FreeSpinsAnimationComponent(_landingAnimators));
            // The coffin component gets the config twice: directly, and wrapped in the icon
            // replace rule built from it.
            _components.Add(new Slot163CoffinComponent(new Slot163IconReplaceRule(_slotConfig), _slotConfig));
        }

        protected override void BuildLandingAnimators()
        {
            // Anticipation applies to three config icon ids: scatter, free-spins scatter and
            // progressive.
            _components.Add(new LandedIconComponent(new List<int> { _slotConfig.Icons.ScatterIconId, _slotConfig.Icons.FreeSpinsScatterIconId, _slotConfig.Icons.ProgressiveIconId }, "anim", "anticipation"));

            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseLandingAnimationComponent<Slot142ScatterLandingAnimator>(0, false, _slotConfig.Icons.ScatterIconId, _slotConfig.Icons.FreeSpinsScatterIconId),
                new Slot163WildLandingAnimationComponent(0, true, _slotConfig.Icons.ProgressiveIconId),
            };
            // The delay component receives the animator array itself as the only entry of an outer
            // array; the same animator objects are then added to the list.
            _components.Add(new AfterStopDelayComponent(new [] { _landingAnimators }));
            _components.AddRange(_landingAnimators);
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();

            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            _components.Add(new MultiEngineIconsDrawOrderComponent(new List<int> {_slotConfig.Icons.ScatterIconId}));
            _components.Add(new Slot163JackpotComponent(_slotConfig.Progressive.JackpotProgressiveIds, _slotConfig));
            _components.Add(new AlternativeAutoSpinsSoundComponent("free_spins_fs", "reels_spin"));
            _components.Add(new AdditionalFreeSpinsBgComponent());
            _components.Add(new Slot163JackpotTooltipComponent());
            _components.Add(new Slot163ProgressiveChestComponent(_slotConfig.Progressive.ChestProgressiveIds, _requestHelper, _denominationHelper));
            _components.Add(new Slot163MonsterBookComponent(_requestHelper, _slotConfig));
        }
    }
}
