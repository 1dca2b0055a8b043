/*
 * Runs one bonus round as a worker step. It builds and starts a Slot455BonusMainController, waits
 * for that controller's Result and then disposes it. Cancellation is checked only once, before the
 * controller is built.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot455.BonusGame.Controllers;
using Slots.Common.Controllers;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.BonusGame.Workers
{
	public class Slot455PlayBonusWorker : IWorker
	{
		private readonly IControllerFactory _controllerFactory;

		public Slot455PlayBonusWorker(IControllerFactory controllerFactory)
		{
			_controllerFactory = controllerFactory;
		}

		public async Task DoWorkAsync(CancellationToken token)
		{
			token.ThrowIfCancellationRequested();

			Slot455BonusMainController controller = await _controllerFactory.CreateEx<Slot455BonusMainController>(null).BuildAsync();
			controller.Start();
			await controller.Result;
			controller.Dispose();
		}
	}
}
