/*
 * Wraps one scene button as a share toggle. If the button is a checkbox, each click flips IsShare.
 * A sharing message sets both IsShare and the button's Checked state. Enable disables the widget
 * when it is off. When no button was found, Source is null, and the casts quietly make every
 * member do nothing to the scene.
 */
using System;
using Evtero.Components;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Core.Components
{
	public class ShareComponent : IShareComponent
	{
		private bool _enable;


		public ShareComponent(AbstractButtonNode btn)
		{
			Source = btn;

			var chkBtn = Source as CheckBoxNode;
			if (chkBtn != null)
			{
				// Only a checkbox is subscribed, and Dispose repeats the same cast, so the attach
				// and detach always match.
				chkBtn.Clicked += _shareCheckbox_Clicked;
			}

			Enable = false;
		}

		private void _shareCheckbox_Clicked()
		{
			IsShare = !IsShare;
		}

		#region Implementation of IDisposable

		public void Dispose()
		{
			var chkBtn = Source as CheckBoxNode;
			if (chkBtn != null)
			{
				chkBtn.Clicked -= _shareCheckbox_Clicked;
			}
		}

		#endregion

		#region Implementation of IShareComponent

		public bool IsShare { get; private set; }

		public bool Enable
		{
			get
			{
				return _enable;
			}
			set
			{
				_enable = value;
				var btn = Source as WidgetNode;
				if (btn != null)
				{
					btn.Disabled = !value;
				}
			}
		}

		#endregion

		#region Implementation of IRoundComponent

		public ContainerNode Source { get; }

		public void ProceedMessage(IMessageCore message)
		{
			var sharingMessage = message as ISharingMessage;
			if (sharingMessage != null)
			{
				IsShare = sharingMessage.IsShare;
				var abBtn = Source as AbstractButtonNode;
				if (abBtn != null)
				{
					abBtn.Checked = sharingMessage.IsShare;
				}
			}
		}

		public void Start()
		{
		}

		#endregion
	}
}
