/*
 * Supplies free-spins fly targets as a plain numbered list instead of reading them from the scene,
 * and keeps its own progress counter. InitFreeFlyTargets copies the current and total progress
 * from the spin's progressive state. Both more-to-unlock queries return that counter, and each
 * update raises it by one until it reaches the total. Before InitFreeFlyTargets runs, both fields
 * are zero.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot119.FreeSpins;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext.Scene;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot153.FreeSpins
{
    class Slot153FlyTargetProvider: Slot119FlyTargetProvider
    {
        private readonly int _progressStepSize;

		private int _currentProgress;
		private int _progressSize;

        public Slot153FlyTargetProvider(SceneObject scene, Slot119ProgressiveStateHelper progressiveStateHelper, int progressStepSize)
            : base(scene, progressiveStateHelper)
        {
            _progressStepSize = progressStepSize;
        }

        protected override List<Slot119FlyTarget> GetTargets(GameComponent holder, string template1, string template2)
        {
            var res = new List<Slot119FlyTarget>();
			// Targets are numbered from 1: a step size of 3 yields Progress 1, 2 and 3, and a step
			// size of zero or less yields an empty list.
			for(int i = 1; i <= _progressStepSize; i++)
			{
				res.Add(new Slot119FlyTarget { Progress = i });
			}
            return res;
        }

		public override void InitFreeFlyTargets(SpinResponse current)
		{
			base.InitFreeFlyTargets(current);

			var state = _progressiveStateHelper.GetProgressiveState(current);
			_currentProgress = state.currentProgress;
			_progressSize = state.progressiveSize;
		}

		/// <summary>
		/// Doesn't use state anymore
		/// </summary>
		protected override void InitFlyTargetState(IEnumerable<IEnumerable<Slot119FlyTarget>> targets, string state) {}

		public override int GetInitialMoreToUnlockCount()
		{
			return _currentProgress;
		}

		public override int GetCurrentMoreToUnlockCount()
		{
			return _currentProgress;
		}

		protected override int GetUpdatedMoreToUnlockCount(int progress)
		{
			// Each call advances the stored counter, so with 4 of 5 it returns 5, and every later
			// call also returns 5.
			if (_currentProgress < _progressSize)
			{
				return ++_currentProgress;
			}
			return _progressSize;
		}
    }
}
