/*
 * Drives the respin visuals mostly by posting named events to the state machines of scene nodes.
 * It swaps the main and respin slots, toggles the board button and prize panel, changes the
 * background and footer mode, and animates the respins counter. Initialize must run before any
 * other method, because it finds the nodes by id and creates the action launcher on the game's
 * frame pulse. Dispose releases that launcher. The win popup is created, passed to the event
 * aggregator for display, and awaited until its completion source finishes.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using System;
using System.Threading.Tasks;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
	public class Slot200ReSpinsAnimationComponent : SlotComponent, IRespinAnimation
	{
		private const string PopupPath = "slot/popups/endrespins/scene.object";

		private Evtero.Scene.V3.AbstractNode _prizePanel;

		private Evtero.Scene.V3.AbstractNode _boardButton;

		private Evtero.Scene.V3.AbstractNode _mainSceneBg;

		private Evtero.Scene.V3.AbstractNode _mainSlot;

		private Evtero.Scene.V3.AbstractNode _respinsSlot;

		private Evtero.Scene.V3.AbstractNode _respinPanel;

		private Evtero.Scene.V3.BitmapTextNode _respinsCount;

		private Evtero.Scene.V3.AbstractNode _startPopup;

		/// <summary>
		/// Runs the counter's interval actions on the game's frame pulse. This component owns it
		/// and disposes it in Dispose.
		/// </summary>
		private ActionLauncher _actionLauncher;

		private const string RecycleStateName = "recycle";

		private const string SpendStateName = "spend";

		private const string FreeSpinsBackgroundStateName = "fs";

		public override void Initialize()
		{
			base.Initialize();
			// Lookup results are not checked here, and later methods cast and use them directly.
			_respinPanel = base.MachineEnvironment.SlotScene.FindById<AbstractNode>("respin_panel");
			_respinsCount = base.MachineEnvironment.SlotScene.FindById<BitmapTextNode>("respin_txt");
			_startPopup = base.MachineEnvironment.SlotScene.FindById<AbstractNode>("respin_start_popup");
			_prizePanel = base.MachineEnvironment.SlotScene.FindById<AbstractNode>("prize_panel");
			_boardButton = base.MachineEnvironment.SlotScene.FindById<AbstractNode>("board_btn");
			_mainSceneBg = base.MachineEnvironment.SlotScene.FindById<AbstractNode>("reel_bg_0");
			_mainSlot = base.MachineEnvironment.SlotScene.FindById<AbstractNode>("slot_0");
			_respinsSlot = base.MachineEnvironment.SlotScene.FindById<AbstractNode>("slot_1");
			// Created after the node lookups, so StartAnimationAsync only works once Initialize
			// has run.
			_actionLauncher = new ActionLauncher(base.MachineEnvironment.SlotScene.Game.FramePulse);
		}

		public void DisableMonopolyButton()
		{
			((GameComponent)_boardButton).PostStateMachineEvent("dis");
		}

		public void EnableMonopolyButton()
		{
			((GameComponent)_boardButton).PostStateMachineEvent("up");
		}

		public void DisableQuests()
		{
			((GameComponent)_prizePanel).PostStateMachineEvent("off");
		}

		public void EnableQuests()
		{
			((GameComponent)_prizePanel).PostStateMachineEvent("on");
		}

		public void HideFreeSpinsPanel()
		{
			base.MachineEnvironment.Footer.SetScatterMode(isScatter: false);
		}

		public void ShowFreeSpinsPanel()
		{
			base.MachineEnvironment.Footer.SetFreeSpinMode(isFreeSpins: true);
		}

		public void ShowRespinsSlot()
		{
			((GameComponent)_mainSlot).PostStateMachineEvent("hide");
			((GameComponent)_respinsSlot).PostStateMachineEvent("show");
		}

		public void ShowMainSlot()
		{
			((GameComponent)_mainSlot).PostStateMachineEvent("default");
			((GameComponent)_respinsSlot).PostStateMachineEvent("hide");
		}

		public void SetFreeSpinBg()
		{
			((GameComponent)_mainSceneBg).PostStateMachineEvent("fs");
		}

		public void SetRegularSpinBg()
		{
			((GameComponent)_mainSceneBg).PostStateMachineEvent("default");
		}

		public async Task ShowRespinsWinPopupAsync(double winAmount)
		{
			// A cancellation while creating or showing the popup ends the method quietly; other
			// exceptions still propagate.
			try
			{
				using RespinsWinPopup popup = await base.MachineEnvironment.SlotUiControlFactory.CreateAndInitializeAsync<RespinsWinPopup>("slot/popups/endrespins/scene.object");
				// Math.Round defaults to rounding half to even, so 2.5 becomes 2 and 3.5 becomes
				// 4.
				popup.PostInitialize((long)Math.Round(winAmount));
				ShowNormalEvent message = new ShowNormalEvent(popup.Root, popup.ShowCompletionSource, needDisableBuyFreeSpins: true);
				// The message carries the popup root and its completion source, and asks for
				// buying free spins to be disabled while it shows.
				base.MachineEnvironment.EventAggregator.SendMessage(message);
				// Waits until the popup signals completion. The using declaration then disposes
				// the popup as the try block ends.
				await popup.ShowCompletionSource.Task;
			}
			catch (OperationCanceledException)
			{
			}
		}

		public override void Dispose()
		{
			_actionLauncher?.Dispose();
			base.Dispose();
		}

		public async Task ShowRespinsAsync()
		{
			// Each event is awaited, so the panel turns static only after the start popup's
			// animation finishes.
			await _startPopup.PostStateMachineEventAsync("anim");
			await _respinPanel.PostStateMachineEventAsync("static");
		}

		public async Task HideRespinsAsync()
		{
			// The three panel states run strictly in order, each waiting for the previous one.
			await _respinPanel.PostStateMachineEventAsync("completed");
			await _respinPanel.PostStateMachineEventAsync("hide");
			await _respinPanel.PostStateMachineEventAsync("default");
		}

		public Task UpdateCountAsync(int respinsCount, bool increasing)
		{
			// A rising count plays the "recycle" state and a falling one plays "spend".
			string text = (increasing ? "recycle" : "spend");
			// Integer division truncates: a 501 ms state gives 250 ms halves.
			int halfDuration = (int)((GameComponent)_respinPanel).FindStateDuration(text) / 2;
			((GameComponent)_respinPanel).PostStateMachineEvent(text);
			// The label changes at the midpoint of the state animation. For a 500 ms state that
			// means 250 ms wait, new number, then another 250 ms wait.
			SequenceInterval animation = new SequenceInterval(new EmptyIntervalAction(halfDuration), new FuncIntervalAction(delegate
			{
				SetCount(respinsCount);
			}), new EmptyIntervalAction(halfDuration));
			// The returned task completes when the whole sequence has played on the launcher.
			return StartAnimationAsync(animation);
		}

		public void SetCount(int respinsCount)
		{
			_respinsCount.TextRenderer.Text = respinsCount.ToString();
		}

		private Task StartAnimationAsync(AbstractIntervalAction animation)
		{
			return _actionLauncher.StartActionAsync(animation);
		}
	}
}
