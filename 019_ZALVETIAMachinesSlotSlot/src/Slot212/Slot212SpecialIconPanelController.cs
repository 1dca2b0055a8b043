/*
 * Controls a scrolling panel of special-icon win tiers. Show fills the item controllers from the
 * data sorted by icon count and picks the won entry, or the smallest one when none won. It moves
 * the items container straight to that item and swaps the back panel for this panel.
 * SetCurrentAsync plays the cursor "anim" and then eases the container from the current item to
 * the item with the matching count. HighlightWinAsync plays the current item's win action. Show
 * must run before the other two, since they read the current item set there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot212.SpecialIconPanel;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Utils;
using static Evtero.Utils.Tweeners;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    public class Slot212SpecialIconPanelController : ISpecialIconPanelController<SpecialIconWinItem>
    {
        private readonly AbstractNode _panelObject;
        private readonly AbstractNode _itemsContainer;
        private readonly ControlNode _cursorObject;
        private readonly AbstractNode _backPanel;
        private readonly IList<ISlot212SpecialIconItemController> _panelItems;
        private readonly ActionLauncher _actionLauncher;

        private ISlot212SpecialIconItemController _currentItem;

        public Slot212SpecialIconPanelController(AbstractNode panelObject, AbstractNode itemsContainer,
            ControlNode cursorObject, IList<ISlot212SpecialIconItemController> panelItems,
            AbstractNode backPanel)
        {
            _panelObject = panelObject;
            _itemsContainer = itemsContainer;
            _cursorObject = cursorObject;
            _panelItems = panelItems;
            _backPanel = backPanel;
            // Actions run on a launcher driven by the panel node's frame pulse.
            _actionLauncher = new ActionLauncher(_panelObject.GetFramePulse());
        }

        public void Show(IList<SpecialIconWinItem> data)
        {
            var items = data
                .OrderBy(i => i.IconsCount)
                .ToList();

            // Only the first n pairs are filled; with 3 data entries and 4 items, the fourth item
            // keeps its old values.
            var n = Math.Min(items.Count, _panelItems.Count);

            for (var i = 0; i < n; i += 1)
            {
                _panelItems[i].IconsCount = items[i].IconsCount;
                _panelItems[i].WinAmount = items[i].WinAmount;
            }

            // items[0] throws if data is empty; after sorting, the fallback is the entry with the
            // fewest icons.
            var win = items.FirstOrDefault(i => i.Won) ?? items[0];
            // First throws if no item holds that count, which happens when the won entry lies
            // beyond the filled items.
            var item = _panelItems.First(i => win.IconsCount == i.IconsCount);

            _currentItem = item;
            _itemsContainer.TransformModel.PositionY = GetContainerPosition(item.Index);

            _backPanel.PostStateMachineEvent("hide");
            _panelObject.PostStateMachineEvent("show");
        }

        public async Task SetCurrentAsync(SpecialIconWinItem current)
        {
            // Moving to the same count plays no animation.
            if (_currentItem.IconsCount == current.IconsCount)
            {
                return;
            }

            var item = _panelItems.FirstOrDefault(i => i.IconsCount == current.IconsCount);

            if (item == null)
            {
                // A count that no item shows is ignored and the current item stays.
                return;
            }

            await _actionLauncher.StartActionAsync(CreateMoveAction(_currentItem.Index, item.Index));

            // The current item changes only after the move animation completes.
            _currentItem = item;
        }

        public Task HighlightWinAsync()
        {
            var actions = new List<AbstractIntervalAction>
            {
                _currentItem.GetWinAction(),
            };

            return _actionLauncher.StartActionAsync(new SequenceInterval(actions));
        }

        private AbstractIntervalAction CreateMoveAction(int indexFrom, int indexTo)
        {
            var actions = new List<AbstractIntervalAction>
            {
                _cursorObject.PostStateMachineEventAndWait("anim"),
            };

            var from = GetContainerPosition(indexFrom);
            var to = GetContainerPosition(indexTo);
            // Interpolates PositionY from the current to the target offset with back ease-in-out,
            // which overshoots slightly at both ends.
            var action =
                new InterpolateIntervalAction<float>().WithParameters(1000f, from, to,
                    MathHelper.LinearFloatInterpolationDelegate, value => { _itemsContainer.TransformModel.PositionY = value; }).WithTimeFunction(
                    t => Back.EaseInOut(t, 0f, 1f));

            actions.Add(action);

            return new SequenceInterval(actions);
        }

        private float GetContainerPosition(int index)
        {
            // The offset is the item's height times its Index, e.g. height 80 at Index 2 gives
            // 160. The list position passed in is assumed to match that item's Index.
            return _panelItems[index].Bounds.Height * _panelItems[index].Index;
        }

        public void Hide()
        {
            _backPanel.PostStateMachineEvent("show");
            _panelObject.PostStateMachineEvent("hide");
        }
    }
}
