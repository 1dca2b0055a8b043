/*
 * Configures a three-row N-ways slot on top of CommonComponentsBuilder. The Build hooks append
 * components to the inherited _components list, while GetSlotParameters and BuildFeatureManager
 * return their results. LONG_WILD_ID ties the slot parameters, the selective ways component and
 * the free-spin wild component to one icon id. The icon model is shared between two components.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot60;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Factory;
using Evtero;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot60Builder : CommonComponentsBuilder
    {
        /// <summary>
        /// Changing this value moves the long wild in all four places that use it at once.
        /// </summary>
        private const int LONG_WILD_ID = 13;
        
        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithoutLinesNoStateMachineComponent();
        }


        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Icon 2 and the long wild are both listed as wilds, while only the long wild appears
            // as a long icon.
            return new LongNWaysSlotParams
            {
                SlotType = SlotType.MainSlot,
                FooterType = FooterType.FooterComponent103WithoutLines,
                SlotRows = 3,
                OffSet = 3,
                WildEnumerator = new BaseWildEnumerator(2),
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(2, 1),
                    new IconDescr(LONG_WILD_ID, 3)
                },
                LongIcons = new List<IconDescr>
                {
                    new IconDescr(LONG_WILD_ID,3)
                }
            };
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            // The manager is built through a delegate passed to PostConstructionFactory together
            // with the start-game response, not by calling its constructor directly.
            return PostConstructionFactory.Create(() => new MultiplierManager(gameSubTypeId, gameSession, EventAggregator), startGame);
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new SelectiveNWaysComponent(new List<int>() { LONG_WILD_ID }, new List<int> { 0 }));
        }

        public override void BuildIconModelComponent()
        {
            // One instance is added and also handed to ResourceSlotComponent, so both components
            // work on the same icon model.
            var iconModel = new DefaultIconModelComponent();
            _components.Add(iconModel);
            _components.Add(new ResourceSlotComponent(iconModel));
        }

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new AdvancedStartBonusComponent(null));
        }

        protected override void BuildWildActivatorComponent()
        {
            _components.Add(new FreeSpinWildComponent(LONG_WILD_ID));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotAnimationComponent("anim", true));
        }

        protected override void BuildScaleComponent()
        {
            _components.Add(new ScaleComponent(new Vector2D(-50, 12), new Vector2D(1.08f, 1.08f)));
        }
    }
}
