/*
 * Adapts three delegates into an ISlotBehavior. Each method calls one delegate with its own
 * arguments plus the spin config and sound model fixed at construction, and returns the action
 * that delegate builds. The start, stop and after-spin plans therefore all get the same config and
 * sounds. Using different ones needs a new instance.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.SlotBehavior
{
	public class SlotBehavior : ISlotBehavior
	{
		private readonly Func<ISpinConfig, IReelSoundModel, AbstractIntervalAction> _startSpinFunc;
        private readonly Func<List<List<int>>, ISpinConfig, IReelSoundModel, AbstractIntervalAction> _stopSpinFunc;
        private readonly Func<List<Line>, List<List<int>>, ISpinConfig, IReelSoundModel, AbstractIntervalAction> _afterSpinFunc;
        private readonly ISpinConfig _spinConfig;
        private readonly IReelSoundModel _sounds;

		public SlotBehavior (
			Func<ISpinConfig, IReelSoundModel, AbstractIntervalAction> startSpinFunc, 
			Func<List<List<int>>, ISpinConfig, IReelSoundModel, AbstractIntervalAction> stopSpinFunc, 
			Func<List<Line>, List<List<int>>, ISpinConfig, IReelSoundModel, AbstractIntervalAction> afterSpinFunc, 
			ISpinConfig spinConfig, 
			IReelSoundModel sounds)
		{
			_startSpinFunc = startSpinFunc;
			_stopSpinFunc = stopSpinFunc;
			_afterSpinFunc = afterSpinFunc;
			_spinConfig = spinConfig;
			_sounds = sounds;
		}

		public AbstractIntervalAction StartSpin ()
		{
			// Delegates are invoked without a null check, so a null delegate throws
			// NullReferenceException at this call, not at construction.
			return _startSpinFunc.Invoke (_spinConfig, _sounds);
		}

		public AbstractIntervalAction StopSpin (List<List<int>> viewReels)
		{
			return _stopSpinFunc.Invoke (viewReels, _spinConfig, _sounds);
		}

		public AbstractIntervalAction AfterSpin (List<Line> winLines, List<List<int>> viewReels)
		{
			return _afterSpinFunc.Invoke(winLines, viewReels, _spinConfig, _sounds);
		}
	}
}
