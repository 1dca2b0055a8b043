using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources.Slot;
using ZALVETIA.Common.UI.UserInterface.Popups;

namespace ZALVETIA.Machines.Slot.Slot.Slot343.Popups
{
    /// <summary>
    /// The progress bar's length popup (343's hive pick, 376's length): a button an item, from the first, 0, while the
    /// scene holds one; a press tells the item chosen. Its scene and node ids are invented (no file gives them); its scene
    /// is a blank placeholder.
    /// </summary>
    [SlotResource("slot/popups/progress_selection/scene.object")]
    public class Slot343HivePopup : PopupV3Layout<int>
    {
        private const string ItemButtonId = "item_{0}_button";

        private readonly List<ButtonNode> _buttons = new List<ButtonNode>();

        public Slot343HivePopup(ContainerNode node) : base(node)
        {
        }

        public event Action<int> Selected;

        /// <summary>Only a pick closes it.</summary>
        public override bool OnNavigateBack() => false;

        /// <summary>The items' buttons off, or on again with false.</summary>
        public void DisableButtons(bool disabled = false) => _buttons.ForEach(button => button.Disabled = disabled);

        /// <summary>The chosen item's button plays the state given.</summary>
        public Task HighlightSelectedItemAsync(int index, string state, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            _buttons[index].PostStateMachineEvent(state);
            return Task.CompletedTask;
        }

        protected override void InitializeComponents()
        {
            for (var item = 0; _sceneObject.FindById<ButtonNode>(string.Format(ItemButtonId, item)) is { } button; item++)
            {
                var selected = item;
                button.Disabled = true;
                button.Clicked += () =>
                {
                    DisableButtons(true);
                    Selected?.Invoke(selected);
                };
                _buttons.Add(button);
            }
        }
    }
}
