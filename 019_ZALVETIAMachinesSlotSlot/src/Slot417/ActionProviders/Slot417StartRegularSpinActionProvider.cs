/*
 * Builds the interval action that starts every regular engine spinning. Both paths go through
 * CreateAllEnginesStart, which first clears the win lines of the animation engine. Outside free
 * spins it also starts the looped spin sound that the stop provider later fades out. Regular spins
 * use a shuffled engine order wrapped in a SeriesAction. Fast spins keep the configured order,
 * drop the staggering delays and wrap everything in a ParallelInterval.
 */
using Autofac;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Minigame;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.Actions;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Common;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using Evtero.Actions;
using Evtero.Actions.Interval;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot355.Configs;
using ReelsEngine;
using IReelSoundModel = ZALVETIA.Machines.Core.Sounds.IReelSoundModel;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.ActionProviders
{
	public class Slot417StartRegularSpinActionProvider : ISlotActionProvider
	{
		/// <summary>
		/// Delay step added once for each full group of ReelCount engines in the start order; see
		/// the division in CreateAllEnginesStart.
		/// </summary>
		private const int SpinTimeoutDelay = 5;
		/// <summary>
		/// Added to the configured spin speed when fast spin is enabled.
		/// </summary>
		private const int FastSpinExtraDelay = 800;
		
		private readonly IMultiReelEngine _multiReelEngine;
		private readonly IReelSoundModel _soundModel;
		private readonly IMultiEngineReelsLinesObject _linesObject;
		private readonly IMultiGameConfig _gameConfig;
		private readonly ISlot355ParamsConfig _paramsConfig;
		private readonly ISlotStateProvider _slotStateProvider;
		private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;
		private readonly IReelEngineHelper         _reelEngineHelper;
		private readonly Slot417MainConfig         _mainConfig;

		public Slot417StartRegularSpinActionProvider(IMultiReelEngine multiReelEngine,
			IMultiGameConfig gameConfig,
			IReelSoundModel soundModel,
			IMultiEngineReelsLinesObject linesObject,
			ISlot355ParamsConfig paramsConfig,
			ISlotStateProvider slotStateProvider,
			ISlotFastSpinConditionProvider fastSpinConditionProvider,
			Slot417MainConfig mainConfig,
			IReelEngineHelper reelEngineHelper)
		{
			_multiReelEngine = multiReelEngine;
			_gameConfig = gameConfig;
			_soundModel = soundModel;
			_linesObject = linesObject;
			_paramsConfig = paramsConfig;
			_slotStateProvider = slotStateProvider;
			_fastSpinConditionProvider = fastSpinConditionProvider;
			_mainConfig = mainConfig;
			_reelEngineHelper = reelEngineHelper;
		}

		public AbstractIntervalAction GetAction()
		{
			if (_fastSpinConditionProvider.IsFastSpinEnabled())
			{
				return new ParallelInterval(GetFastSpinEngineAction());
			}

			return new SeriesAction(GetRegularEngineAction());
		}

		private List<AbstractIntervalAction> GetRegularEngineAction()
		{
			// The indexes are copied into a new list so that Shuffle reorders the copy and not the
			// configured collection.
			List<int> startingOrder = _paramsConfig.RegularEnginesIndexes.ToList();
			startingOrder.Shuffle();

			return CreateAllEnginesStart(startingOrder);
		}
		
		private List<AbstractIntervalAction> GetFastSpinEngineAction()
		{
			var engines = new List<int>();
			for (int i = 0; i < _mainConfig.ParamsConfig.ReelCount; i++)
			{
				engines.AddRange(_reelEngineHelper.GetEngineIndexes(i));
			}
			
			// Fast spin starts the engines in their configured order, without shuffling.
			return CreateAllEnginesStart(_paramsConfig.RegularEnginesIndexes.ToList());
		}

		private List<AbstractIntervalAction> CreateAllEnginesStart(IList<int> startingOrder)
		{
			var enginesStartActions = new List<AbstractIntervalAction>();

			enginesStartActions.Add(new ClearLinesAction(_linesObject.MultiLinesRenderObjects[_paramsConfig.AnimEngineIndex]));
			// Free spins skip the looped start sound, so it starts only outside free spins;
			// CanStopBgSpinSound in the stop provider decides when it fades.
			if (!_slotStateProvider.IsFreespins)
			{
				enginesStartActions.Add(new PlaySoundLoopedAction(_soundModel.GetStartSpinSound()));
			}

			for (int i = 0; i < startingOrder.Count; i++)
			{
				// Integer division groups positions by ReelCount: with ReelCount 5, positions 0 to
				// 4 get delay 0 and positions 5 to 9 get 5, so each later group waits one more
				// step.
				EmptyIntervalAction delayBeforeStart = new EmptyIntervalAction(i / _paramsConfig.ReelCount * SpinTimeoutDelay); 
				AbstractIntervalAction singleEngineAction = GetSingleEngineAction(startingOrder[i]); 
				// With fast spin the delay is dropped and the engine start is added on its own, so
				// all engines begin together inside the outer ParallelInterval.
				enginesStartActions.Add( _fastSpinConditionProvider.IsFastSpinEnabled()? singleEngineAction : 
					new ParallelInterval(delayBeforeStart, singleEngineAction));
			}

			return enginesStartActions;
		}

		/// <summary>
		/// Builds one engine's start by first stopping every running animation on that engine, then
		/// starting its single reel 0 with the engine's regular acceleration duration and the speed
		/// from GetSpinSpeed. The lines object passed in is always the animation engine's,
		/// whichever engine is being started.
		/// </summary>
		private AbstractIntervalAction GetSingleEngineAction(int engineIndex)
		{
			AbstractIntervalAction action =
				new SlotStartActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel,
					                           _linesObject.MultiLinesRenderObjects[_paramsConfig.AnimEngineIndex],
					                           _gameConfig.GameConfigs[engineIndex].RegularSpinConfig).AddCustom(
						                           new FuncIntervalAction(() => { _multiReelEngine.ReelEngines[engineIndex].StopAllAnimations(); }))
				                                                                                  .AddSingleReelStart(0, (b, index) =>
				                                                                                   b.AddStartSpin(_gameConfig.GameConfigs[engineIndex].RegularSpinConfig.AccelerationDuration, GetSpinSpeed(engineIndex), 1)).Build();
			return action;
		}
		
		/// <summary>
		/// For example, a configured speed of 1000 becomes 1800 under fast spin and stays 1000
		/// otherwise.
		/// </summary>
		private int GetSpinSpeed(int index)
		{
			if (!_fastSpinConditionProvider.IsFastSpinEnabled())
			{
				return _gameConfig.GameConfigs[index].RegularSpinConfig.SpinSpeed;
			}
			return _gameConfig.GameConfigs[index].RegularSpinConfig.SpinSpeed + FastSpinExtraDelay;
		}
	}
}
