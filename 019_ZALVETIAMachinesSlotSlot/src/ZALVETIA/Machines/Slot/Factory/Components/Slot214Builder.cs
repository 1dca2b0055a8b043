using System.Collections.Generic;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.ReSpins;
using ZALVETIA.Machines.Slot.RespinsSlot;
using ZALVETIA.Machines.Slot.Slot.Slot214;
using ZALVETIA.Machines.Slot.Slot.Slot214.Features;
using ZALVETIA.Machines.Slot.Slot.Slot214.Moving;
using ZALVETIA.Machines.Slot.Slot.Slot214.Progress;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 214 (in the form of 137's and 153's builders): its two slots side by side
    /// on the re-spins' state machine, its walking wilds over both (walking on re-spins), its wild features' conditions and,
    /// for each slot, its info panel and progress panels. Its scene's and panels' ids, progressives, modes and icons are
    /// invented, as no file gives them.
    /// </summary>
    public class Slot214Builder : MultiEngineComponentsBuilder
    {
        private const string WalkingWildSceneId = "walking_wild";
        private const int CollideIconId = 20;
        private const int MoveToCollideDelay = 500;

        /// <summary>Each slot's wild (its character's icon) and its progressives: its re-spins', free spins' and bonus's.</summary>
        private static readonly int[] WildIconIds = { 2, 15 };
        private static readonly int[][] ProgressiveIds = { new[] { 1, 2, 3 }, new[] { 4, 5, 6 } };

        private readonly IActivityReSpinDetector _respinDetector = new ReSpinsActivityEngineDetector();
        private readonly ISlotConfigManager _slotConfigManager;
        private Slot214Config _slotConfig;

        public Slot214Builder(ISlotConfigManager slotConfigManager)
        {
            _slotConfigManager = slotConfigManager;
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            _slotConfig = _slotConfigManager.LoadCustomConfig<Slot214Config>(subGameId);
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create(() => new Slot214SlotParams());
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new IconModelComponentWithoutRecreation());
        }

        protected override void BuildLineRendererComponent()
        {
            _components.Add(new MultiEngineLineRendererComponent());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new RespinMultiEngineGameStateMachineComponent());
        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new RespinsAutoSpinAnimationComponent(FooterComponent));
        }

        protected override void BuildExperienceComponent()
        {
            _components.Add(new RespinExperienceComponent());
        }

        protected override void BuildCommonFeatureComponent()
        {
            _components.Add(new Slot214ConditionProviderComponent());
            _components.Add(new Slot214WalkingWildComponent(WalkingWildSceneId, _respinDetector, CollideIconId, MoveToCollideDelay));
        }

        /// <summary>Each slot's panels (its progressive's free spins' mode the slot's number from 1).</summary>
        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            for (var slot = 0; slot < Slot214SlotParams.SlotsCount; slot++)
            {
                var progressiveIds = new List<int>(ProgressiveIds[slot]);
                _components.Add(new Slot214InfoPanelComponent(slot, progressiveIds, WildIconIds[slot], slot + 1));
                _components.Add(new Slot214ProgressPanelComponent(slot, progressiveIds, new Slot214SlotIconFilter(slot), _slotConfig));
            }
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
        }
    }
}
