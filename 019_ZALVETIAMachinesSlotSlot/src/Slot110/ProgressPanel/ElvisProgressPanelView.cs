using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.SkipEvents;

namespace ZALVETIA.Machines.Slot.Slot.Slot110.ProgressPanel
{
    /// <summary>
    /// The progress panel's scene ("progress_panel": "on" while it counts, "off" while locked in free spins): its
    /// items "item_0", "item_1"... the first of which, as many as the progress, are shown. Each new item plays its
    /// "show" state as the progress grows, the panel telling the slot that its animation is open; with
    /// WithSkipAnimation it tells that they may be skipped (SkipEvents.Enabled, then Disabled), and a skip ends them at once.
    /// </summary>
    internal class ElvisProgressPanelView : IProgressPanelView
    {
        public const string PanelName = "progress_panel";
        public const string ItemPattern = "item_{0}";

        private readonly IEventAggregator _eventAggregator;
        private AbstractNode _panel;
        private List<AbstractNode> _items = new List<AbstractNode>();
        private int _currentProgress;
        private bool _isSkipEnabled;
        private CancellationTokenSource _skip;

        public ElvisProgressPanelView(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>Lets a skip end the panel's running animations.</summary>
        public ElvisProgressPanelView WithSkipAnimation()
        {
            _isSkipEnabled = true;
            return this;
        }

        public void Initialize(ProgressPanelViewParameters parameters)
        {
            _panel = parameters.GameScene.FindById<AbstractNode>(PanelName);
            if (_panel != null)
            {
                _items = ZALVETIA.Machines.Shared.Utils.FindAllByPattern<AbstractNode>(_panel, ItemPattern);
            }
        }

        public void InitProgress(int value, int size, double coins)
        {
            _currentProgress = value;
            for (var index = 0; index < _items.Count; index++)
            {
                _items[index].PostStateMachineEvent(index < value ? "show" : "hide");
            }
        }

        public async Task IncrementProgress(int value, int size, double coins, List<IconIndex> icons)
        {
            var from = _currentProgress;
            _currentProgress = value;
            if (value <= from)
            {
                return;
            }

            _eventAggregator?.SendMessageAsync(new SlotEvents.PopupIsOpened());
            _skip = new CancellationTokenSource();
            var shown = new List<Task>();
            for (var index = from; index < value && index < _items.Count; index++)
            {
                shown.Add(_items[index].PostStateMachineEventAsync("show"));
            }

            // (While they show they may be skipped, as 117's and 122's panels tell.)
            if (_isSkipEnabled)
            {
                _eventAggregator?.SendMessageAsync<Enabled>();
            }
            await Task.WhenAny(Task.WhenAll(shown), Task.Delay(Timeout.Infinite, _skip.Token));
            _skip = null;
            if (_isSkipEnabled)
            {
                _eventAggregator?.SendMessageAsync<Disabled>();
            }
            // A full bar starts over once shown.
            if (value >= size)
            {
                InitProgress(0, size, coins);
            }
        }

        public void SetActive(bool isEnable)
        {
            _panel?.PostStateMachineEvent(isEnable ? "on" : "off");
        }

        public void Skip()
        {
            if (_isSkipEnabled)
            {
                _skip?.Cancel();
            }
        }
    }
}
