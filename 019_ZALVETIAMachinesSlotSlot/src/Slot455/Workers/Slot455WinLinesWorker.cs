/*
 * Runs the auto-spin win-line action from the factory on the frame pulse. The returned task is
 * wrapped with WithCancellation on the same token.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions.Lines;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Workers
{
	public class Slot455WinLinesWorker : IWorker
	{
		private readonly IFramePulse _framePulse;
		private readonly WinLineActionFactory _winLineFactory;

		public Slot455WinLinesWorker(IFramePulse framePulse, WinLineActionFactory winLineFactory)
		{
			_framePulse = framePulse;
			_winLineFactory = winLineFactory;
		}

		public Task DoWorkAsync(CancellationToken token)
		{
			// Create is called on every run, so each run plays a newly built action.
			return _framePulse.StartActionAsync(_winLineFactory.Create(WinLineActionType.AutoSpin), token)
				.WithCancellation(token);
		}
	}
}
