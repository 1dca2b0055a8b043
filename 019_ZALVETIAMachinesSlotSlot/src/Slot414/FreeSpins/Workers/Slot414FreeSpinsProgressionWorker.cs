/*
 * Worker run during free spins that plays the extended-grid trail animations and then waits for
 * the pot hit action.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Pots;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.FreeSpins.Workers
{
	public class Slot414FreeSpinsProgressionWorker : IWorker
	{
		private readonly Dictionary<bool, ISlot414TrailProcessor> _trailProcessors;

		private readonly ISlot414PotController _potController;

		private readonly ICondition _isFsEnd;
		private readonly ICondition _isRsStart;

		public Slot414FreeSpinsProgressionWorker(
			IList<ISlot414TrailProcessor> trailProcessors,
			ISlot414PotController potController,
			IConditionProvider conditionProvider)
		{
			_potController = potController;
			// Processors are keyed by IsExtendedGrid. ToDictionary throws if two processors share
			// a value, and the lookup in DoWorkAsync throws if none has true.
			_trailProcessors = trailProcessors.ToDictionary(x => x.IsExtendedGrid);
			_isFsEnd = conditionProvider.GetCondition<ICondition>("IsFreeSpinsEnd");
			_isRsStart = conditionProvider.GetCondition<ICondition>("IsReSpinsStart");
		}

		public async Task DoWorkAsync(CancellationToken token)
		{
			_trailProcessors[true].PlayTrailAnimations();

			// The worker's token is passed only when free spins end or respins start. On other
			// spins CancellationToken.None is used, so cancelling the worker does not cancel the
			// pot wait.
			if (_isFsEnd.IsSatisfied() || _isRsStart.IsSatisfied())
			{
				await _potController.GetHitActionAsync(token);
			}
			else
			{
				await _potController.GetHitActionAsync(CancellationToken.None);
			}
		}
	}
}
