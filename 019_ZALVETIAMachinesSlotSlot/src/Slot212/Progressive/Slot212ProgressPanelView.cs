/*
 * Drives a row of progress items found as "item_0", "item_1"… under the "progress_{id}" node
 * inside "slot_top_panel". Each item is shown or hidden by posting state-machine events.
 * InitProgress sets every item at once, while IncrementProgress animates only the newly reached
 * items and remembers the value. Initialize must run before either method.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Common;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.Progressive
{
    class Slot212ProgressPanelView : IProgressPanelView
    {
        private readonly int _progressId;

        private AbstractNode _panel;
        private IList<AbstractNode> _items;
        private int _currentProgress;

        public Slot212ProgressPanelView(int progressId)
        {
            _progressId = progressId;
        }

        public void Initialize(ProgressPanelViewParameters parameters)
        {
            var scene = parameters.GameScene;

            _panel = ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<AbstractNode>(scene, "slot_top_panel");

            var progressPanel = _panel.FindById<AbstractNode>($"progress_{_progressId}");

            _items = ZALVETIA.Machines.Shared.Utils.FindAllByPattern<AbstractNode>(progressPanel, "item_{0}", 0);
        }

        public void InitProgress(int value, int size, double coins)
        {
            _currentProgress = value;

            // The loop runs to size, so size must not exceed the number of items found; value 2
            // with size 4 posts show, show, hide, hide.
            for (var i = 0; i < size; i += 1)
            {
                _items[i].PostStateMachineEvent(i < value ? "show" : "hide");
            }
        }

        public async Task IncrementProgress(int value, int size, double coins, List<IconIndex> icons)
        {
            var tasks = new List<Task>();

            if (_currentProgress == value)
            {
                return;
            }

            // Only items from the stored value up to the new one are shown, e.g. 2 to 5 shows
            // items 2, 3 and 4. A lower value runs no loop and hides nothing, yet the stored value
            // still drops.
            for (int j = _currentProgress; j < value ; j++)
            {
                tasks.Add(_items[j].PostStateMachineEventAsync("show"));
            }

            _currentProgress = value;

            await Task.WhenAll(tasks);
        }

        public void SetActive(bool isEnable)
        {
            // True switches the panel to "fs_panel", false to "jp_panel".
            _panel.PostStateMachineEvent(isEnable ? "fs_panel" : "jp_panel");
        }

        public void Skip()
        {
        }
    }
}
