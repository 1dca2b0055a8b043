/*
 * Screen-lock popup built from the ScreenLockPopup scene object. InitializeComponents resolves the
 * ScreenLock node and its children by id, then runs the base initialization. OnInitialize forwards
 * each click on the LockBtn checkbox to ScreenLockOffChanged. ScreenLockOff reads and writes that
 * checkbox directly, and DoClose ends the popup with Unit.Nothing.
 */
using System;
using Evtero;
using Slots.Common;
using Slots.Common.Scene.Resources;
using Evtero.Content;
using Evtero.Tools;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ZALVETIA.Common.UserInterface.Factory;

namespace ZALVETIA.Common.UserInterface.Popups
{
	[SceneResource("Popups/ScreenLockPopup.object")]
	public class ScreenLockPopup : PopupV3<Unit>
	{
		public event Action ScreenLockOffChanged;

		public bool ScreenLockOff
		{
			get
			{
				return _lockBtn.Checked;
			}
			set
			{
				_lockBtn.Checked = value;
			}
		}

		protected ControlNode _screenLock;
		protected ButtonNode _closeBtn;
		protected CheckBoxNode _lockBtn;
		protected ControlNode _popup_bounds;

		public ScreenLockPopup(ContainerNode node)
			: base(node)
		{
		}

		public void DoClose()
		{
			Close(Unit.Nothing);
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			_lockBtn.Clicked += OnBuyButtonClicked;
		}

		private void OnBuyButtonClicked()
		{
			// The event carries no value, so handlers read the new checkbox state through
			// ScreenLockOff.
			ScreenLockOffChanged?.Invoke();
		}

		public static class States
		{
			public const string Up = "up";
		}

		public void CloseBtn_Up()
		{
			// The literal matches States.Up.
			_closeBtn.StateMachine.SendEvent("up");
		}

		public void LockBtn_Up()
		{
			_lockBtn.StateMachine.SendEvent("up");
		}

		protected override void InitializeComponents()
		{
			_screenLock = _sceneObject.FindById<ControlNode>("ScreenLock");
			_closeBtn = _screenLock.FindById<ButtonNode>("CloseBtn");
			_lockBtn = _screenLock.FindById<CheckBoxNode>("LockBtn");
			_popup_bounds = _screenLock.FindById<ControlNode>("popup_bounds");
			base.InitializeComponents();
		}
	}
}
