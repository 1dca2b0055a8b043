/*
 * Changes the regular spin animation based on the fast-spin feature flag. When fast spin is on,
 * the spin start becomes one parallel action with a StartFastSpinAction per engine, and the line
 * animation is replaced by an empty action. When it is off, both use the base behaviour. The slot
 * stop action is always empty.
 */
using ZALVETIA.Machines.Core;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Actions;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Scale;
using Evtero;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Action.Animation
{
	internal class Slot409MultiEngineRegularSpinAnimationComponent :
		MultiEngineScaleRegularSpinAnimationComponent
	{
		private readonly FastSpinDataProvider _fastSpinDataProvider;
		// The fast spin start takes the core's engines, lines and sound: the slot's core lines and sound model.
		private readonly IMultiEngineReelsLinesObject _coreLinesObject;
		private readonly ZALVETIA.Machines.Core.Sounds.IReelSoundModel _coreSoundModel;

		public Slot409MultiEngineRegularSpinAnimationComponent(FastSpinDataProvider fastSpinDataProvider,
			IMultiEngineReelsLinesObject coreLinesObject, ZALVETIA.Machines.Core.Sounds.IReelSoundModel coreSoundModel)
		{
			_fastSpinDataProvider = fastSpinDataProvider;
			_coreLinesObject = coreLinesObject;
			_coreSoundModel = coreSoundModel;
		}

		protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
		{
			// Returned in both modes, so this component adds no stop animation of its own.
			return new EmptyIntervalAction();
		}

		protected override AbstractIntervalAction CreateStartSpinAnimation()
		{
			return !_fastSpinDataProvider.IsFastSpinFeatureEnabled
				? base.CreateStartSpinAnimation()
				: CreateStartFastSpinAnimation();
		}

		private AbstractIntervalAction CreateStartFastSpinAnimation()
		{
			// Index i selects the engine, its lines render object and its game config together, so
			// these collections must stay aligned by engine index. The cast to the core ReelEngine
			// throws at runtime if an engine is of another type.
			return MultiEngineUtils.CreateAllEnginesParallelAction(_reelEngines,
				i => new StartFastSpinAction(
					_fastSpinDataProvider,
					(ZALVETIA.Machines.Core.ReelEngine)_reelEngines[i],
					_coreLinesObject.MultiLinesRenderObjects[i],
					_coreSoundModel.GetStartSpinSound(),
					MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i])
				));
		}

		protected override AbstractIntervalAction CreateLineAnimation(SpinResponse response,
			IReelSoundModel soundModelFactory)
		{
			// The flag is read each time this is called, so it follows the setting that is current
			// when the line animation is built.
			return _fastSpinDataProvider.IsFastSpinFeatureEnabled 
				? new EmptyIntervalAction() 
				: base.CreateLineAnimation(response, soundModelFactory);
		}
	}
}
