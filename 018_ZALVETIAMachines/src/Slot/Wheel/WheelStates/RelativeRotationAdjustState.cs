namespace ZALVETIA.Machines.Slot.Wheel.WheelStates
{
    /// <summary>
    /// Aims the spin at its stop sector ahead of a slow-down of the given duration from this state's speed to rest:
    /// it hands over where that slow-down's way ends on the sector's middle.
    /// </summary>
    public class RelativeRotationAdjustState : RotationAdjustState
    {
        private int _decelerateDuration;

        protected override float StopDistanceAngle =>
            GetAccelerateDistance(_decelerateDuration) - WheelUtils.GetSign(Direction) * StopSector.Segment.MiddleAngle;

        public RelativeRotationAdjustState WithDecelerateDuration(int decelerateDuration)
        {
            _decelerateDuration = decelerateDuration;
            return this;
        }

        protected override void VerifyState()
        {
            base.VerifyState();
            if (_decelerateDuration == 0)
            {
                ThrowIsNotAssigned(nameof(_decelerateDuration));
            }
        }
    }
}
