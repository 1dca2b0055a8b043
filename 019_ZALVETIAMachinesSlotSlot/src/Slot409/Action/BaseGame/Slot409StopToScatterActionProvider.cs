/*
 * Builds the scatter win animation. During free spins it returns a single
 * Slot409ScatterScaleAction on the big-icon engine. Otherwise it runs one ScatterScaleAction per
 * engine in parallel, each fed that engine's sub view reels, sub win lines, spin config and
 * scatter icon indexes, the win and start-spin sounds, and the holder node returned by
 * GetObjectToScale.
 */
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Scale;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Action.BaseGame
{
	public class Slot409StopToScatterActionProvider : ISlotActionProvider
	{
		// private fields

		private readonly Slot409ReelEnginesConfig _enginesConfig;
		private readonly ISlotStateProvider _slotStateProvider;
		private readonly IMultiReelEngine _multiReelEngine;
		private readonly IReelSoundModel _soundModel;
		private readonly IMultiEngineResponseHolder _responseHolder;
		private readonly IMultiGameConfig _gameConfigs;
		private readonly IMultiEngineSlotParams _slotParams;
		private readonly ISlotSceneProvider _slotSceneProvider;

		// constructors

		public Slot409StopToScatterActionProvider(
			Slot409ReelEnginesConfig enginesConfig,
			ISlotStateProvider slotStateProvider,
			IMultiReelEngine multiReelEngine,
			IReelSoundModel soundModel,
			IMultiEngineResponseHolder responseHolder,
			IMultiGameConfig gameConfigs,
			IMultiEngineSlotParams slotParams,
			ISlotSceneProvider slotSceneProvider)
		{
			_enginesConfig = enginesConfig;
			_slotStateProvider = slotStateProvider;
			_multiReelEngine = multiReelEngine;
			_soundModel = soundModel;
			_responseHolder = responseHolder;
			_gameConfigs = gameConfigs;
			_slotParams = slotParams;
			_slotSceneProvider = slotSceneProvider;
		}

		// public methods

		public AbstractIntervalAction GetAction()
		{
			return GetScatterLineAnimation(_enginesConfig.FreeSpinBigIconEngineId);
		}

		private AbstractIntervalAction GetScatterLineAnimation(int engineIndex)
		{
			// The free-spin check is made when GetAction is called, so the branch follows the slot
			// state at that moment.
			if (_slotStateProvider.IsFreespins)
			{
				return new Slot409ScatterScaleAction(_multiReelEngine.ReelEngines[_enginesConfig.FreeSpinBigIconEngineId]);
			}

			// Outside free spins this builds a single parallel action across all engines, each
			// engine scaling its own holder node.
			return MultiEngineUtils.CreateAllEnginesParallelAction(_multiReelEngine.ReelEngines,
				i => new ScatterScaleAction(
					_multiReelEngine.ReelEngines[i],
					_responseHolder.SubViewReels[i],
					_responseHolder.SubWinLines[i],
					MultiEngineUtils.GetSpinConfig(_slotStateProvider, _gameConfigs.GameConfigs[i]),
					"repeated",
					_soundModel.GetWinSound(),
					_soundModel.GetStartSpinSound(),
					_slotParams.Params[i].ScatterIcons.Select(icon => icon.IconIndex),
					GetObjectToScale(i)));
		}

		private AbstractNode GetObjectToScale(int engineIndex)
		{
			// The node id is the engine's AnimIconHolderName used as a format string with the
			// engine index as its argument, so a pattern containing {0} gets that number, such as
			// 2 for engine 2.
			return _slotSceneProvider.SlotScene.FindById<AbstractNode>(string.Format(
				_slotParams.Params[engineIndex].ResourceConvention.AnimIconHolderName,
				engineIndex));
		}
	}
}
