/*
 * Owns the top jackpot panel: Initialize builds it from the data provider and the slot scene, each
 * Run refreshes the provider's values, and Dispose releases the panel before the base cleanup.
 */
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Slot.Components;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    public class Slot212JackpotComponent : SlotComponent, IRunnerComponent
    {
        private readonly IJackpotDataProvider _dataProvider;

        private IJackpotPanel<IJackpotItemListener> _panel;

        public Slot212JackpotComponent(IJackpotDataProvider dataProvider)
        {
            _dataProvider = dataProvider;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Needs the slot scene loaded, since the builder looks up the panel's nodes by id.
            _panel = new Slot212JackpotPanelBuilder(_dataProvider, MachineEnvironment.SlotScene).Build();
        }

        public override void Dispose()
        {
            _panel.Dispose();

            base.Dispose();
        }

        public void Run(Awaiter<bool> awaiter)
        {
            _dataProvider.Update();
        }
    }
}
