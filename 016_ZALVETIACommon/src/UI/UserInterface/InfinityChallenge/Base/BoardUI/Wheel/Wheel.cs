/*
 * Holds a wheel's speed and reads and writes its angle directly on the wrapped transform.
 */
using Evtero.Models;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Wheel
{
    public class Wheel
    {
        private readonly TransformModel _bigCircle;
        public float Speed;

        public Wheel(TransformModel bigCircle) {
            _bigCircle = bigCircle;
        }

        public float Angle {
            get => _bigCircle.Angle;
            // The remainder keeps the sign of the value, so 370 becomes 10 and -30 stays -30.
            set => _bigCircle.Angle = value % 360f;
        }
    }
}
