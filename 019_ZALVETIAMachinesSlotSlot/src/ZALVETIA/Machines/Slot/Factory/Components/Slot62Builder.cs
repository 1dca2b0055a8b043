/*
 * Configures a four-row long-icon slot with re-spins on top of CommonComponentsBuilder. The
 * footer, action-plan builder, start animation and extra animation component are all re-spin
 * variants, and bets go through StaticLinesBetManager. Build hooks append to the inherited
 * _components list, while GetSlotParameters and BuildFooterComponent return values.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot62;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Components;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Evtero;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot62Builder : CommonComponentsBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterComponentWithReSpin();
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Icon 1 is both the only wild and the only long icon, and SlotRows and OffSet are
            // both 4 here.
            return new LongIconsSlotParams
            {
                SlotRows = 4,
                OffSet = 4,
                FooterType = FooterType.FooterComponentWithReSpin,
                WildIcons = new List<IconDescr>() { new IconDescr(1, 1) },
                WildEnumerator = new BaseWildEnumerator(1),
                LongIcons = new List<IconDescr>() { new IconDescr(1, 1) }
            };
        }
        protected override void BuildWildActivatorComponent()
        {
            // The four ints are passed as given to the Slot62-specific sticky wild component.
            _components.Add(new Slot62StickyWildComponent(new List<int> { 2, 3, 14, 15 }));
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new Slot62AnticipatorsActivatorComponent());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new ReSpinActionPlanBuilderComponent(2));
        }

        protected override void BuildScaleComponent()
        {
            _components.Add(new ScaleComponent(new Vector2D(-59, 0), new Vector2D(1.1f, 1.1f)));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new ReSpinStartSlotAnimationComponent("sound", false));
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame,
            GameSession gameSession)
        {
            // The manager is built through PostConstructionFactory with the start-game response
            // rather than by a direct constructor call.
            return PostConstructionFactory.Create(() => new StaticLinesBetManager(gameSubTypeId, gameSession, EventAggregator), startGame);
        }

        /// <summary>
        /// The base implementation is not called, so the re-spin animation component is the only
        /// one this hook adds.
        /// </summary>
        protected override void BuildExperienceAndEvenSendersComponents()
        {
            _components.Add(new Slot62ReSpinAnimationComponent());
        }
    }
}
