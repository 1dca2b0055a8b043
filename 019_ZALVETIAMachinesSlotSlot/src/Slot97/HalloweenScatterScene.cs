/*
 * Runs the scatter pick mini-game in three steps. Initialise finds the fade and roll-out objects
 * and builds one HalloweenScatterItem per "fs_item_{n}" child. Callers then play ShowStart, await
 * WaitForResult until an item is clicked, and play ShowResult with that choice. A click completes
 * the shared TaskCompletionSource with the clicked item's index, so it counts only after
 * WaitForResult has created a pending source. Each Show method queues interval actions on one
 * ActionLauncher driven by the frame pulse and returns the task for the whole sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenScatterScene
    {
        private HalloweenScatterItem[] _items;
        private TaskCompletionSource<int> _taskSource;
        private ActionLauncher _actionLauncher;
        private SceneObject _fade;
        private SceneObject _rtOpen;
        private SceneObject _rtCycle;

        public void Initialise(SceneObject scene, Evtero.IFramePulse pulse)
        {
            _actionLauncher = new ActionLauncher(pulse);

            _fade = scene.FindById<SceneObject>("fs_minigame_fade");
            _rtOpen = scene.FindById<SceneObject>("rt_minigame_open").FindById<SceneObject>("open");
            _rtCycle = scene.FindById<SceneObject>("rt_minigame_cycle").FindById<SceneObject>("cycle");

            _items = scene.FindById<SceneObject>("fs_minigame")
                .FindAllByPattern("fs_item_{0}")
                .Select(item => new HalloweenScatterItem(item as SceneObject))
                .ToArray();

            foreach (var item in _items)
            {
                item.Clicked += ItemOnClicked;
            }
        }

        private void ItemOnClicked(HalloweenScatterItem initiator)
        {
            // The index follows the array order built in Initialise, which is the order
            // FindAllByPattern returned the items.
            var index = Array.IndexOf(_items, initiator);

            // Clicks before the first WaitForResult find no source, and clicks after the first
            // find it completed; both are ignored.
            if (_taskSource != null && !_taskSource.Task.IsCompleted)
            {
                _taskSource.SetResult(index);
            }
        }

        public Task ShowStart(List<IconIndex> icons)
        {
            // The steps run in order: fade in, put items into start states, wait for the open
            // animation to finish, then swap the open layer for the cycle layer and start every
            // item cycling.
            var actions = new List<AbstractIntervalAction>
            {
                new FuncIntervalAction(() => _fade.PostStateMachineEvent("show")),
                new FuncIntervalAction(() =>
                {
                    for (var i = 0; i < _items.Length; i++)
                    {
                        _items[i].ToStart(icons.Count < _items.Length ? 0 : icons[i].Line);
                    }
                }),
                _rtOpen.PostStateMachineEventAndWait("show"),
                new FuncIntervalAction(() => _rtOpen.PostStateMachineEvent("default")),
                new FuncIntervalAction(() => _rtCycle.PostStateMachineEvent("show")),
                new FuncIntervalAction(() =>
                {
                    foreach (var item in _items)
                    {
                        item.ToCycle();
                    }
                })
            };

            return _actionLauncher.StartActionsAsync(actions);
        }

        public Task<int> WaitForResult()
        {
            // Each call replaces the source, so an earlier unfinished task is never completed by
            // later clicks.
            _taskSource = new TaskCompletionSource<int>();
            return _taskSource.Task;
        }

        public Task ShowResult(int winIndex, List<int> winIds)
        {
            // The sequence stops the cycle layer, shows each item's result and holds for
            // (int)(1000 * 4.5f) + 1125 = 4500 + 1125 = 5625 ms. It then fades out and returns
            // every item to "default".
            var actions = new List<AbstractIntervalAction>
            {
                new FuncIntervalAction(() => _rtCycle.PostStateMachineEvent("default")),
                new FuncIntervalAction(() =>
                {
                    for (var i = 0; i < _items.Length; i++)
                    {
                        // winIds is indexed for every item and picks that item's label state; only
                        // the item at winIndex plays "win", the rest "dim".
                        _items[i].ToResult(i == winIndex, winIds[i]);
                    }
                }),
                new EmptyIntervalAction(0) { DurationInMilliseconds = (int)(1000 * 4.5f) + 1125 },
                new FuncIntervalAction(() => _fade.PostStateMachineEvent("hide")),
                new FuncIntervalAction(() =>
                {
                    foreach (var item in _items)
                    {
                        item.Hide();
                    }
                })
            };

            return _actionLauncher.StartActionsAsync(actions);
        }
    }
}
