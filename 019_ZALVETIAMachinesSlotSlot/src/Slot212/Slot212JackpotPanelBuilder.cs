/*
 * Builds the jackpot panel by pairing each jackpot item with a text node under the scene's
 * "slot_top_panel" node, then subscribing a listener that writes the item's amount into that node.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using Evtero.Components;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    public class Slot212JackpotPanelBuilder : IJackpotPanelBuilder<IJackpotItemListener>
    {
        private readonly IJackpotDataProvider _dataProvider;
        private readonly GameComponent _slotScene;

        public Slot212JackpotPanelBuilder(IJackpotDataProvider dataProvider, GameComponent slotScene)
        {
            _dataProvider = dataProvider;
            _slotScene = slotScene;
        }

        public IJackpotPanel<IJackpotItemListener> Build()
        {
            var items = new List<IJackpotItemListener>(_dataProvider.Items.Count);

            var panel = _slotScene.FindById<AbstractNode>("slot_top_panel");

            foreach (var item in _dataProvider.Items)
            {
                // The node id comes from the item id, so id 2 gives "jackpot_item_2" and the
                // scene's node names must follow the data provider's ids.
                var text = panel.FindById<AbstractTextRendererNode>(string.Format("jackpot_item_{0}", item.Id));
                var itemListener = new Slot212JackpotPanelItem(item, text, new InstantJackpotCountingAnimation());

                // Subscribing also writes the current amount at once, so the text is filled before
                // any change event arrives.
                itemListener.Subscribe();

                items.Add(itemListener);
            }

            return new JackpotPanel<IJackpotItemListener>(items);
        }
    }
}
