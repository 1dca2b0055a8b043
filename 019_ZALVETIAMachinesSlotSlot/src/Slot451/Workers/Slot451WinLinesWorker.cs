/*
 * Plays the win-line presentation by creating a Present-type action from the factory and running
 * it on the frame pulse. The returned task follows the given cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions.Lines;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Workers
{
	public class Slot451WinLinesWorker : IWorker
	{
		private readonly IFramePulse _framePulse;
		private readonly WinLineActionFactory _winLineFactory;

		public Slot451WinLinesWorker(IFramePulse framePulse, WinLineActionFactory winLineFactory)
		{
			_framePulse = framePulse;
			_winLineFactory = winLineFactory;
		}

		public Task DoWorkAsync(CancellationToken token)
		{
			// The token goes both to StartActionAsync and to WithCancellation. A new action is
			// built on every call.
			return _framePulse
				.StartActionAsync(_winLineFactory.Create(WinLineActionType.Present), token)
				.WithCancellation(token);
		}
	}
}
