/*
 * Contract for a slot with a scatter pick game. The host reports scatters per reel, starts the
 * scatter animation with the spin result and an action, and passes the server reply back. The slot
 * raises selection and finish events and tests free spin win lines.
 */
using System;
using Evtero;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Size = Evtero.Size;

namespace ZALVETIA.Machines.VideoSlot
{
	public enum TooltipWordWrap
	{
		Auto,
		Manual
	}

	public interface ITouchableSlot
	{
		void OnScatterAppeared(int reelIndex);
		void StartScatterAnimation(SpinResult mSpinResult, IScattterAction action);

		void ShowScatterResult(ScatterMiniGameMessage response);

		event EventHandler<SelectedScatterEventArgs> OnSelectScatterSlot;
		event EventHandler<ScatterFinishedEventArgs> OnScatterFinished;
		event EventHandler OnChooseAnimationStarted;

		PluginConfiguration Configuration { get; }

		int FreeSpinIconId { get; }
		bool IsFreeSpinWinLine(SpinResult spinResult, WinLineResult resultWinLine);
	}
}
