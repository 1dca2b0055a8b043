/*
 * Drives the free-spin meter nodes in the slot scene from the milestone progression returned by
 * Slot442MeterDataProvider. The constructor builds lazy lookups for the meter container and for
 * one node per index, so the scene is searched only on first use. WinMeterAsync plays "win" on the
 * node for the current total. When a new milestone lands exactly on the trigger value, it also
 * plays "win" on the node keyed by MeterMaxWinNodes and then waits. ResetMeterAsync either resets
 * the container when the total is 0 or sets every node from the start index up to the total to
 * "static".
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Meter
{
	using global::ReelsEngine.V2ToV3Migration;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using ZALVETIA.Machines.Slot.Scene;
	using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;
	using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
	using Evtero;
	using Evtero.Scene.V3;
	using Evtero.Ext;

	public class Slot442MeterController
	{
		#region Constants

		private const string FsMeterNodeId = "fs_meter";
		/// <summary>
		/// Node id for each meter index, so index 3 gives "meter_win_3".
		/// </summary>
		private const string FsMeterWinItemPattern = "meter_win_{0}";

		#endregion
		
		private readonly Slot442MeterDataProvider _meterDataProvider;
		private readonly ISlotSceneProvider _slotSceneProvider;
		private readonly Slot442MainConfig _mainConfig;

		private Lazy<ControlNode> _fsMeter;

		/// <summary>
		/// Keys are filled once by InitMeterNodes, and indexing a key that was not built throws
		/// KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<int, Lazy<ControlNode>> _meterNodes = new Dictionary<int, Lazy<ControlNode>>();
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Slot442MeterController"/> class.
		/// </summary>
		public Slot442MeterController(
			ISlotSceneProvider slotSceneProvider,
			Slot442MeterDataProvider meterDataProvider,
			Slot442MainConfig mainConfig)
		{
			_meterDataProvider = meterDataProvider;
			_mainConfig = mainConfig;
			_slotSceneProvider = slotSceneProvider;
			
			InitMeterNodes();
		}

		/// <summary>
		/// Wins the meter asynchronous.
		/// </summary>
		/// <returns>Task.</returns>
		public async Task WinMeterAsync(CancellationToken token)
		{
			var progression = _meterDataProvider.GetMeterProgression(false);

			if (progression == null)
			{
				return;
			}

			// Indexes by the progression total directly, so the total has to be one of the keys
			// built in InitMeterNodes.
			await _meterNodes[progression.Total].Value.PostStateMachineEventAsync("win", token);

			// Runs only for a new milestone whose total equals the trigger value. The extra node
			// is looked up by MeterMaxWinNodes as a key: with start index 1 and 5 nodes the keys
			// are 1 to 5, so this targets the last one.
			if(progression.NewMilestoneReached && progression.Total == _mainConfig.ParamsConfig.MeterProgressionTriggerValue)
			{
				await _meterNodes[_mainConfig.ParamsConfig.MeterMaxWinNodes].Value.PostStateMachineEventAsync("win", token);
				await GameTimer.Wait(_mainConfig.AnimationsConfig.FsWinAnimationDelay, null, token);
			}
		}

		/// <summary>
		/// Resets the meter asynchronous.
		/// </summary>
		/// <param name="isRestore">The scenario restoration flag</param>
		/// <returns>Task.</returns>
		public Task ResetMeterAsync(bool isRestore, CancellationToken token)
		{
			var progression = _meterDataProvider.GetMeterProgression(isRestore);

			if (progression == null)
			{
				return Task.CompletedTask;
			}

			try
			{
				var tasks = new List<Task>();
				// A total of 0 only posts "reset" to the container, and no per-index node is
				// touched.
				if (progression.Total == 0)
				{
					return _fsMeter.Value.PostStateMachineEventAsync("reset", token);
				}

				// The loop is inclusive: with start index 1 and total 3, nodes 1, 2 and 3 get
				// "static" at once, and the returned task waits for all of them.
				for (var i = _mainConfig.ParamsConfig.MeterStartIndex; i <= progression.Total; i++)
				{
					tasks.Add(_meterNodes[i].Value.PostStateMachineEventAsync("static", token));
				}

				return Task.WhenAll(tasks);
			}
			catch (OperationCanceledException)
			{
				// no op
			}

			return Task.CompletedTask;
		}
		
		private void InitMeterNodes()
		{
			RemoveOldNodes();

			// Lazy, so FindById runs on first access rather than in the constructor, when the
			// scene may not be available yet.
			_fsMeter = new Lazy<ControlNode>(() => _slotSceneProvider.SlotScene.FindById<ControlNode>(FsMeterNodeId));

			// Range takes a start and a count, so start 1 with count 5 yields keys 1 to 5.
			Enumerable.Range(_mainConfig.ParamsConfig.MeterStartIndex, _mainConfig.ParamsConfig.MeterMaxWinNodes)
				.ToList()
				.ForEach(i =>
				{
					_meterNodes.Add(i,
						new Lazy<ControlNode>(() => _slotSceneProvider.SlotScene.FindById<ControlNode>(
							string.Format(FsMeterWinItemPattern, i))));
				});
		}
		
		private void RemoveOldNodes()
		{
			_meterNodes.Clear();
		}
	}
}
