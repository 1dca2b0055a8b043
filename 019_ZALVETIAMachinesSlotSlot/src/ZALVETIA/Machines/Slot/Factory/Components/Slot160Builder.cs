/*
 * Builds the component set for slot 160 on top of Slot137Builder. It keeps the base additional
 * components and appends a progress panel. Its event-sender and jackpot steps never call base, so
 * they replace whatever the base methods add. The progress panel component pairs a
 * PuzzleProgressPanel with a PuzzleProgressBonus that is tied to the builder's EventAggregator and
 * uses bonus id 31.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot.Components.PuzzleFeature.Panel;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.Slot.Slot152;
using ZALVETIA.Machines.Slot.Slot.Slot160;
using ZALVETIA.Machines.Slot.Slot.Slot160.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.PuzzleFeature;
using ZALVETIA.Machines.Slot.SlotEventSenders;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot160Builder : Slot137Builder
    {
        public Slot160Builder(ISlotConfigManager slotConfigManager) : base(slotConfigManager)
        {
        }

        protected override void BuildAdditionalComponents()
        {
            // Base components are added first, so the progress panel always ends up after them in
            // _components.
            base.BuildAdditionalComponents();

            //progress panel
            _components.Add(new Slot160ProgressPanelComponent(
                new PuzzleProgressPanel(new PuzzleProgressPanelView(), new List<int>(), 0, 2),
                ((SlotBonus)new PuzzleProgressBonus(EventAggregator)).WithBonusId(31)));
        }
        
        protected override void BuildEventSenders()
        {
            _components.Add(new Slot152ProgressPopupEventSenderComponent());
            _components.Add(new FooterEventSenderComponent());
        }

        protected override void BuildJackpotComponent()
        {
            _components.Add(new Slot160JackpotComponent(SlotConfig, DenominationHelper));
        }
    }
    
}
