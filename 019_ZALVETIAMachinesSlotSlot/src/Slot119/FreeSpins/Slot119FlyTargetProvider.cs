using System.Collections.Generic;
using System.Linq;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot119.FreeSpins
{
    /// <summary>
    /// The places the free spins' coins fly to, and the count of coins still to collect before the next slot opens (the
    /// machine's own: its targets, their state and its counts). The targets are taken from the slot's scene by the
    /// templates of the first and the second slot's targets (invented ids) and handed to the coins in turn.
    /// </summary>
    public abstract class Slot119FlyTargetProvider
    {
        private const string FirstSlotTargetTemplate = "fly_target_1_{0}";
        private const string SecondSlotTargetTemplate = "fly_target_2_{0}";

        protected readonly SceneObject _scene;
        protected readonly Slot119ProgressiveStateHelper _progressiveStateHelper;
        private List<Slot119FlyTarget> _freeTargets = new List<Slot119FlyTarget>();
        private int _nextTarget;

        protected Slot119FlyTargetProvider(SceneObject scene, Slot119ProgressiveStateHelper progressiveStateHelper)
        {
            _scene = scene;
            _progressiveStateHelper = progressiveStateHelper;
        }

        /// <summary>Takes the targets afresh and sets them to the response's progress; the coins take them from the first.</summary>
        public virtual void InitFreeFlyTargets(SpinResponse current)
        {
            _freeTargets = GetTargets(_scene, FirstSlotTargetTemplate, SecondSlotTargetTemplate);
            _nextTarget = 0;
            InitFlyTargetState(new[] { _freeTargets }, _progressiveStateHelper.GetProgressiveState(current)?.currentProgress.ToString());
        }

        /// <summary>The target of the next coin: the targets in turn, from the first again after the last.</summary>
        public Slot119FlyTarget GetNextTarget()
        {
            return _freeTargets.Count == 0 ? new Slot119FlyTarget() : _freeTargets[_nextTarget++ % _freeTargets.Count];
        }

        /// <summary>A coin of the target's progress has flown: the count still to collect moves on.</summary>
        public int UpdateMoreToUnlock(int progress)
        {
            return GetUpdatedMoreToUnlockCount(progress);
        }

        protected abstract List<Slot119FlyTarget> GetTargets(GameComponent holder, string template1, string template2);

        protected abstract void InitFlyTargetState(IEnumerable<IEnumerable<Slot119FlyTarget>> targets, string state);

        public abstract int GetInitialMoreToUnlockCount();

        public abstract int GetCurrentMoreToUnlockCount();

        protected abstract int GetUpdatedMoreToUnlockCount(int progress);
    }
}
