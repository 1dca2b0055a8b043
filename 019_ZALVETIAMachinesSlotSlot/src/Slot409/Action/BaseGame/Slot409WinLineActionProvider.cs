/*
 * Builds the win-line animation as one parallel action with an AutoSpinScaleAction per engine.
 * Each uses that engine's sub win lines and sub view reels, its game config's FreeSpinConfig, the
 * win sound, and the holder node returned by GetObjectsToScale.
 */
using System;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Scale;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Scene;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using IMultiEngineResponseHolder = ZALVETIA.Machines.Shared.Slot.MultiEngine.IMultiEngineResponseHolder;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Action.BaseGame
{
	public class Slot409WinLineActionProvider : ISlotActionProvider
	{
		private readonly ZALVETIA.Machines.Shared.Slot.MultiEngine.IMultiReelEngine _multiReelEngine;
		private readonly IReelSoundModel _soundModel;
		private readonly IMultiGameConfig _multiGameConfig;
		private readonly IMultiEngineSlotParams _multiSlotParams;
		private readonly ISlotSceneProvider _sceneProvider;
		private readonly IMultiEngineResponseHolder _responseHolder;

		public Slot409WinLineActionProvider(
			ISlotSceneProvider sceneProvider,
			IMultiEngineResponseHolder responseHolder,
			IReelSoundModel soundModel,
			IMultiGameConfig multiGameConfig,
			IMultiEngineSlotParams multiSlotParams,
			ZALVETIA.Machines.Shared.Slot.MultiEngine.IMultiReelEngine multiReelEngine)
		{
			_sceneProvider = sceneProvider;
			_responseHolder = responseHolder;
			_soundModel = soundModel;
			_multiGameConfig = multiGameConfig;
			_multiSlotParams = multiSlotParams;
			_multiReelEngine = multiReelEngine;
		}

		public AbstractIntervalAction GetAction()
		{
			// Index i is used for the engine, the response sub lists, the game configs and the
			// slot params, so all of them must be ordered the same way. The FreeSpinConfig is
			// passed whether or not free spins are active.
			return MultiEngineUtils.CreateAllEnginesParallelAction(_multiReelEngine.ReelEngines, i =>
				new AutoSpinScaleAction(
					_multiReelEngine.ReelEngines[i],
					_responseHolder.SubWinLines[i],
					_responseHolder.SubViewReels[i],
					_multiGameConfig.GameConfigs[i].FreeSpinConfig,
					_soundModel.GetWinSound(),
					GetObjectsToScale(i)));
		}

		private AbstractNode GetObjectsToScale(int engineId)
		{
			// Same lookup as the scatter provider: the engine's AnimIconHolderName is formatted
			// with engineId to get the scene node id.
			return _sceneProvider.SlotScene.FindById<AbstractNode>(string.Format(
				_multiSlotParams.Params[engineId].ResourceConvention.AnimIconHolderName,
				engineId));
		}
	}
}
