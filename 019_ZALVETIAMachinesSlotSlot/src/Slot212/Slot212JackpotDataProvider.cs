/*
 * Builds four jackpot entries, Mini, Minor, Major and Grand with ids 0 to 3, and wraps them in a
 * general JackpotDataProvider to which every public member delegates. Each entry gets a
 * progressive-state provider wired to the event aggregator, the state machine, the bet manager and
 * the two jackpot conditions. Initialize must run before any other member, because the inner
 * provider is null until then.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Slot.Components;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Common;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.DataProviders;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    public class Slot212JackpotDataProvider : SlotComponent, IJackpotDataProvider
    {
        private IJackpotDataProvider _dataProvider;

        public override void Initialize()
        {
            // The ids 0 to 3 also name the panel text nodes "jackpot_item_0" to "jackpot_item_3"
            // and are the ids the dance-board popup asks for.
            var items = new List<IJackpotItemDataProvider>
            {
                CreateItemDataProvider(CreateItem(0, NamedJackpot.Mini)),
                CreateItemDataProvider(CreateItem(1, NamedJackpot.Minor)),
                CreateItemDataProvider(CreateItem(2, NamedJackpot.Major)),
                CreateItemDataProvider(CreateItem(3, NamedJackpot.Grand))
            };

            _dataProvider = new JackpotDataProvider(items);

            InitializeItems();
        }

        /// <summary>
        /// Virtual so a derived machine can swap the per-item provider; the two conditions are
        /// fetched by the keys that Slot212ConditionProviderComponent registers.
        /// </summary>
        protected virtual IJackpotItemDataProvider CreateItemDataProvider(IJackpotItem item)
        {
            return new ProgressiveStateJackpotDataProvider(
                item,
                MachineEnvironment.EventAggregator,
                GameStateMachine,
                StartGameResponse,
                MachineEnvironment.BetManager,
                MachineEnvironment.ConditionProvider.GetCondition<ICondition<SpinResponse, int>>("JackpotUpdate"),
                MachineEnvironment.ConditionProvider.GetGenericCondition<ProgressiveState>("JackpotWin"));
        }

        protected virtual JackpotItem CreateItem(int id, NamedJackpot jackpot)
        {
            return new JackpotItem(id, jackpot);
        }

        public IReadOnlyList<IJackpotItem> Items
        {
            get { return _dataProvider.Items; }
        }

        public void InitializeItems()
        {
            _dataProvider.InitializeItems();
            // Refreshes right after setting up the items so they hold current values as soon as
            // initialization ends.
            _dataProvider.Update();
        }

        public IJackpotItem GetJackpotItemByName(NamedJackpot jackpotName)
        {
            return _dataProvider.GetJackpotItemByName(jackpotName);
        }

        public IJackpotItem GetJackpotItemById(long jackpotId)
        {
            return _dataProvider.GetJackpotItemById(jackpotId);
        }

        public void Update()
        {
            _dataProvider.Update();
        }
    }
}
