/*
 * Manages a group of scene buttons as one pick component that tracks which buttons have been
 * chosen. It records each chosen button as an index and id pair in a `SelectionInfo`. It attaches
 * one click handler per button and raises `OnTouch` with the pressed button's index and id, unless
 * that button was already selected. Each round message passes through `ProceedMessage`, which
 * updates the remaining picks, replays restored or live selections into the `SelectionInfo`, and
 * writes the selection lists back into the message. `Dispose` detaches the same delegates the
 * constructor attached.
 */
using Evtero.Scene.V3;
using System;
using System.Collections.Generic;
using MinigameEngine.Infrastructure.Messaging;
using MinigameEngine.Infrastructure.Executor.Extensions;
using System.Linq;
using Evtero.Scene.V3.Widgets;
using Evtero.Components;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Core;
using ReelsEngine.V2ToV3Migration;
using MinigameEngine.Infrastructure.Interface;

namespace ZALVETIA.Machines.Minigame.MiniGame25
{

    [Obsolete("Old Engine Do not use. Only for BunnyBarn support.")]
    class ButtonsComponentOld: EventBaseEntity, IButtonsComponent
    {
        public event EventHandler<SelectionEventArgs> OnTouch;

        private readonly List<AbstractButtonNode> _buttons;
        /// <summary>
        /// Holds the click delegates in the same order as `_buttons`, so `Dispose` can detach the
        /// exact instances; a new lambda would not match and would stay attached.
        /// </summary>
        private readonly List<Action> _handlers;
        private readonly BehaviourType _behaviour;
        private readonly ComponentConfiguration _configuration;
        private readonly ContainerNode _scene;
        /// <summary>
        /// Picks left, copied from the latest round message; a touch while this is zero or below
        /// disables every button.
        /// </summary>
        private int _picks;
        private bool _enable;
        /// <summary>
        /// Holds the selection state of this component; it is returned by `GetSelectionInfo` and
        /// stored into every processed message.
        /// </summary>
        private SelectionInfo info;

        public SendType SendValue { get; private set; }

        public ButtonsComponentOld(List<AbstractButtonNode> buttons, ComponentConfiguration configuration, ContainerNode rootScene)
        {
            _scene = rootScene;
            _buttons = buttons;
            _configuration = configuration;
            _behaviour = _configuration.Behaviour;
            Name = configuration.Name;
            OthersId = _buttons.Select(x => x.GetUniqueId(rootScene)).ToList();

            _handlers = _buttons.Select(button => (Action)(() => OnButtonTouch(button))).ToList();
            for (int i = 0; i < _buttons.Count; i++)
            {
                _buttons[i].Clicked += _handlers[i];
            }

            // Goes through the setter, so every button is made untouchable until something enables
            // the component.
            Enable = false;

            // Indexes come from `IndexOf`, so three distinct buttons give 0, 1, 2; a button listed
            // twice would repeat its first position.
            var ids = new List<string>();
            var indexes = new List<int>();
            foreach (var button in buttons)
            {
                var id = button.GetUniqueId(_scene);
                ids.Add(id);
                indexes.Add(_buttons.IndexOf(button));
            }
            info = new SelectionInfo(indexes, ids);
        }
        public string Name { get; private set; }
        public ContainerNode Source
        {
            get
            {
                return _scene;
            }            
        }       

        public bool Enable
        {
            get
            {
                return _enable;
            }
            set
            {
                _enable = value;                
                EnableButtons(_enable);
            }
        }
        /// <summary>
        /// Steps run in this order: store picks, apply a restored index, merge a restored
        /// `SelectionInfo`, record the live pick, then publish the lists, so the published lists
        /// already include this message's pick.
        /// </summary>
        public void ProceedMessage(IRoundMessage message)
        {
            if (message != null)
            {
                _picks = message.Picks;
                if (message.IsRestore)
                {
                    var sel = message.GetSelection();
                    if (sel != null)
                    {
                        ApplySelection((int)sel);
                    }
                }

                // This is a direct cast, so a property value of another type throws
                // `InvalidCastException`, while a missing value passes as null and is skipped.
                var restoreSelection = (SelectionInfo)message.GetPropertyValue("SelectionInfo");
                if (restoreSelection != null && restoreSelection.IsRestored)
                {
                    info.RestoreSelect(restoreSelection);
                }

                var selectionArgs = message.SelectionArgs;
                if (selectionArgs != null)
                {
                    info.Select(selectionArgs.Index, selectionArgs.Id);
                }

                message.SetValue("allId", info.AllId);
                message.SetValue("allIndex", info.AllIndex);
                message.SetValue("currentSelectedId", info.CurrentSelectedId);
                message.SetValue("currentSelectedIndex", info.CurrentSelectedIndex);
                message.SetValue("allSelectedId", info.AllSelectedId);
                message.SetValue("allSelectedIndex", info.AllSelectedIndex);
                message.SetValue("notSelectedId", info.NotSelectedId);
                message.SetValue("notSelectedIndex", info.NotSelectedIndex);

                // Stores the live `info` object rather than a snapshot, so later selections also
                // show through this message value.
                message.SetValue("SelectionInfo", info);
            }
        }

        public void ProceedMessage(IMessageCore message)
        {
            // Messages that are not round messages become null through `as` and are ignored by the
            // overload above.
            ProceedMessage(message as IRoundMessage);
        }
        protected List<string> OthersId { get; private set; }
        protected string SelectedId { get; private set; }

        public void Dispose()
        {
            for (int i = 0; i < _buttons.Count; i++)
            {
                _buttons[i].Clicked -= _handlers[i];
            }
            _buttons.Clear();
        }
        /// <summary>
        /// An index at or past the button count is ignored; only indexes inside the list are marked
        /// as selected.
        /// </summary>
        private void ApplySelection(int selection)
        {
            if (selection < _buttons.Count)
            {
                var id = _buttons[selection].GetUniqueId(_scene);
                info.Select(selection, id);
            }
        }
        /// <summary>
        /// With no picks left, the buttons are disabled but the touch is still reported. The
        /// touched button turns untouchable first, and a button already selected by both index and
        /// id raises nothing.
        /// </summary>
        private void OnButtonTouch(AbstractButtonNode button)
        {
            if (_picks <= 0)
            {
                Enable = false;
            }

            if (button != null)
            {
                button.SetButtonsTouchability(false);
                var index = _buttons.IndexOf(button);
                var id = button.GetUniqueId(_scene);
                if (info.AllSelectedIndex.Contains(index) && info.AllSelectedId.Contains(id))
                {
                    return;
                }
                RaiseEvent(OnTouch, new CustomSelectionEventArgs(index, id));
            }
        }
        public void Start()
        {
        }
        private void EnableButtons(bool enable)
        {
            _buttons.ForEach(b => b.SetButtonsTouchability(enable));
        }

        public SelectionInfo GetSelectionInfo()
        {
            return info;
        }
    }

    /// <summary>
    /// The id-taking constructor passes the index as both base arguments, while the other passes
    /// the given server value, which defaults to -1.
    /// </summary>
    public class CustomSelectionEventArgs : SelectionEventArgs
    {
        [Obsolete("Old Engine Do not use. Only for BunnyBarn support.")]
        public CustomSelectionEventArgs(int index, string id) : base(index, index)
        {
            Id = id;
        }

        public CustomSelectionEventArgs(int index, int serverValue = -1) : base(index, serverValue)
        {
        }
    }

}
