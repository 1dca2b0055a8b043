/*
 * Turns a list of scene buttons into one selectable set. Each click runs OnButtonTouch, which
 * counts touches against the round's pick limit, disables the button and raises OnTouch.
 * ProceedMessage takes round messages: it resets that limit, folds the selections the game sends
 * back into the shared SelectionInfo, and writes that info into the message. Dispose detaches the
 * click handlers that the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Components;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using MinigameEngine.Infrastructure;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Core.Components
{
	public class ButtonsComponent : EventBaseEntity, IButtonsComponent
	{
		private const string ComponentTemplate = "{0}.{1}";
		private readonly List<AbstractButtonNode> _buttons;
		/// <summary>
		/// Holds one closure per button, in the same order as _buttons, so Dispose can detach each
		/// one by position.
		/// </summary>
		private readonly List<Action> _handlers = new List<Action>();
		private readonly SelectionInfo _info;
		/// <summary>
		/// Touches allowed in the current round. It starts at 0, so a touch before any round
		/// message raises it disables the whole set at once.
		/// </summary>
		private int _picks;


		private int _touchCount;
		private bool _enable;

		public ButtonsComponent(List<AbstractButtonNode> buttons, ComponentConfiguration configuration, ContainerNode rootScene)
		{
			Source = rootScene;
			_buttons = buttons;
			SendValue = configuration.SendValue;
			Name = configuration.Name;

			foreach (AbstractButtonNode btn in _buttons)
			{
				Action handler = BtnOnClicked(btn);
				_handlers.Add(handler);
				btn.Clicked += handler;

			}
			List<string> ids = new List<string>(); 
			List<int> indexes = new List<int>();
			foreach (var button in buttons)
			{
				string id = button.GetUniqueId(Source);
				ids.Add(id);
				indexes.Add(_buttons.IndexOf(button));
			}
			_info = new SelectionInfo(indexes, ids);
			// The set starts disabled. It is switched on only through Enable, for example when a
			// message asks to restore defaults.
			Enable = false;
		}

		private Action BtnOnClicked(AbstractButtonNode btn)
		{
			return () => OnButtonTouch(btn);
		}

		public string Name { get; private set; }
		public ContainerNode Source { get; }
		public SendType SendValue { get; private set; }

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

		public event EventHandler<SelectionEventArgs> OnTouch;


		public void ProceedMessage(IMessageCore msg)
		{
			var message = msg as IRoundMessage;
			if (message != null)
			{
				// A higher pick count, or a manual setting, starts counting again from zero. For
				// example, with 1 pick so far and Picks 3 in the message, three more touches are
				// allowed.
				if (message.Picks > _picks ||  message.SetPicksManually)
				{
					_picks = message.Picks;
					_touchCount = 0;
				}
				
				
				var selectionArgs = message.SelectionArgs;
				// Selections are applied before the values are written, so the message carries the
				// updated SelectionInfo.
				ApplyGameSelection(selectionArgs);
				
					message.SetValue(GetComponentKey(Constants.AllIdKey), _info.AllId);
				
				message.SetValue(GetComponentKey(Constants.AllIndexKey), _info.AllIndex);
				message.SetValue(GetComponentKey(Constants.CurrentSelectedIdKey), _info.CurrentSelectedId);
				message.SetValue(GetComponentKey(Constants.CurrentSelectedIndexKey), _info.CurrentSelectedIndex);
				message.SetValue(GetComponentKey(Constants.AllSelectedIdKey), _info.AllSelectedId);
				message.SetValue(GetComponentKey(Constants.AllSelectedIndexKey), _info.AllSelectedIndex);
				message.SetValue(GetComponentKey(Constants.NotSelectedIdKey), _info.NotSelectedId);
				message.SetValue(GetComponentKey(Constants.NotSelectedIdexKey), _info.NotSelectedIndex);
				message.SetValue(GetComponentKey(Constants.SelectionInfo), _info);
				
				if (selectionArgs != null)
				{
					//restore defaults after applying values
					_info.RestoreDefaults(selectionArgs.RestoreDefaults);
					if (selectionArgs.RestoreDefaults)
					{
						Enable = true;
					}

				}
			}
		}

		public SelectionInfo GetSelectionInfo()
		{
			return _info;
		}
		private void ApplyGameSelection(SelectionEventArgs selection)
		{
			if (selection != null)
			{
				// In Count mode, a non-negative ValueToServer from the game replaces the local
				// touch count, so counting continues from the game's value.
				if (SendValue == SendType.Count && selection.ValueToServer >= 0)
				{
					_touchCount = selection.ValueToServer;
				}
				
				foreach (var idx in selection.AllSelectedIndex)
				{
					if (idx < _buttons.Count)
					{
						string id = _buttons[idx].GetUniqueId(Source); 
						_info.Select(idx, id);
					}
				}

				RestoreTochedButtons(selection.RestoredIndex);
			}
		}
		private void RestoreTochedButtons(IEnumerable<int> restoredIndex)
		{
			if (restoredIndex != null)
			{
				foreach (var idx in restoredIndex)
					if (idx < _buttons.Count)
					{
						// Buttons the game names as restored are enabled again, undoing the
						// disable from OnButtonTouch.
						_buttons[idx].Disabled = false;
					}
			}
		}

		#region Implementation of IRoundComponent

		public void Start()
		{
		}

		#endregion

		#region Implementation of IDisposable

		public void Dispose()
		{
			for (int index = 0; index < _buttons.Count && index < _handlers.Count; index++)
			{
				// Handlers are detached by position. Clearing _buttons afterwards also empties the
				// list passed to the constructor, because the list is stored, not copied.
				_buttons[index].Clicked -= _handlers[index];
			}

			_handlers.Clear();
			_buttons.Clear();
		}

		#endregion

		private void OnButtonTouch(AbstractButtonNode btn)
		{
			_touchCount++;
			// With _picks 2, the second touch leaves 0 and disables every button that is still
			// unselected. The touched button is then disabled either way.
			int possibleTouches = _picks - _touchCount;

			if (possibleTouches <= 0)
			{
				Enable = false;
			}

			btn.Disabled = true;
			int idx = _buttons.IndexOf(btn);
			string id = btn.GetUniqueId(Source);
			// An unknown id means the stored id list is stale, so it is rebuilt from the current
			// buttons.
			if (!_info.AllId.Contains(id))
			{
				var ids = _buttons.Select(x => x.GetUniqueId(Source)).ToList(); 
				_info.UpdateAll(ids);
			}

			// A button already recorded by both index and id raises no event. The selection is not
			// recorded here; ApplyGameSelection records it when a message brings it back.
			if (_info.AllSelectedIndex.Contains(idx) && _info.AllSelectedId.Contains(id))
			{
				return;
			}

			// In Count mode the server gets the touch number; otherwise it gets the button's
			// position.
			int valueToServer = SendValue == SendType.Count ? _touchCount : idx;
			this.RaiseEvent(OnTouch, new SelectionEventArgs(idx, valueToServer){SendType = SendValue});
		}

		private void EnableButtons(bool enable)
		{
			for (int index = 0; index < _buttons.Count; index++)
			{
				AbstractButtonNode button = _buttons[index];
				// Buttons that are already selected keep their disabled state whatever the flag.
				if (_info.NotSelectedIndex.Contains(index))
				{
					button.Disabled = !enable;
				}
			}
		}

		private string GetComponentKey(string key)
		{
			// A name of "Buttons" with the key "allId" gives "Buttons.allId". With no name, the
			// bare key is used.
			return string.IsNullOrEmpty(Name) ? key : string.Format(ComponentTemplate, Name, key);
		}
	}
}
