using Evtero;
using ZALVETIA.Machines.Core;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator
{
    /// <summary>A reel that anticipates spins on at the anticipation's speed, reached over its acceleration's time.</summary>
    public class ReelAccelerateAnticipator : IReelAnticipator
    {
        private readonly IReelEngine _engine;
        private readonly int _reelIndex;
        private readonly int _spinSpeed;
        private readonly int _accelerationDuration;

        public ReelAccelerateAnticipator(IReelEngine engine, int reelIndex, int spinSpeed, int accelerationDuration)
        {
            _engine = engine;
            _reelIndex = reelIndex;
            _spinSpeed = spinSpeed;
            _accelerationDuration = accelerationDuration;
        }

        public void StartAnticipation()
        {
            if (_engine is ReelEngine reelEngine)
            {
                reelEngine.ChangeVelocity(_reelIndex, new Vector2D(0, _spinSpeed), _accelerationDuration);
            }
        }

        /// <summary>The reel's stop follows: nothing to undo.</summary>
        public void EndAnticipation()
        {
        }
    }
}
