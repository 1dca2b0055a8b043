/*
 * Runs the lottery tutorial popup. At initialization it writes a fixed ticket count and plays the
 * screen's show state. Closing first awaits the screen's close state event and only then closes
 * through the base with the given result.
 */
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using System;

namespace ZALVETIA.Common.UserInterface.Popups
{
	[SceneResource("Lottery/TutorialPopup/scene@.object", SceneAspect.AspectRatio16_9)]
	public class LotteryTutorial : PopupV3<bool>
	{
		public static class States
		{
			public const string Default = "default";
			public const string Show = "show";
			public const string Close = "close";
			public const string Up = "up";
		}

		protected ControlNode _screen;
		protected RenderStatesNode _numAmount;
		protected ButtonNode _closeBtn;
		protected BitmapTextNode _ticketsAmount;

		/// <summary>
		/// Written as text at initialization, so the popup always shows 100.
		/// </summary>
		private const byte TicketsForPachinko = 100;

		public LotteryTutorial(ContainerNode containerNode)
			: base(containerNode)
		{
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			_ticketsAmount.TextRenderer.Text = TicketsForPachinko.ToString();
			Screen_Show();
		}

		/// <summary>
		/// Because this is async void, the caller returns before the base Close runs. Any exception
		/// from the awaited event cannot be caught by the caller.
		/// </summary>
		public override async void Close(bool result)
		{
			await _screen.PostStateMachineEventAsync(States.Close);
			base.Close(result);
		}

		public void Screen_Default()
		{
			_screen.StateMachine.SendEvent(States.Default);
		}

		public void Screen_Show()
		{
			_screen.StateMachine.SendEvent(States.Show);
		}

		public void Screen_Close()
		{
			_screen.StateMachine.SendEvent(States.Close);
		}

		public void CloseBtn_Up()
		{
			_closeBtn.StateMachine.SendEvent(States.Up);
		}

		/// <summary>
		/// ticketsAmount lives under numAmount, which lives under screen, so the lookups must go in
		/// this order.
		/// </summary>
		protected override void InitializeComponents()
		{
			_screen = _sceneObject.FindById<ControlNode>("screen");
			_numAmount = _screen.FindById<RenderStatesNode>("numAmount");
			_closeBtn = _screen.FindById<ButtonNode>("CloseBtn");
			_ticketsAmount = _numAmount.FindById<BitmapTextNode>("ticketsAmount");
			base.InitializeComponents();
		}
	}
}
