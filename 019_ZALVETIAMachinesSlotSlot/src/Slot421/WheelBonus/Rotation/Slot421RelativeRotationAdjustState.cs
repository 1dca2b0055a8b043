/*
 * Rotation adjust state that measures its stop distance from the start angle of the target sector.
 * The distance is taken up to the angle covered over a set deceleration duration.
 * WithDecelerateDuration must be given a nonzero value before VerifyState runs.
 */
using ZALVETIA.Machines.Slot.Wheel;
using ZALVETIA.Machines.Slot.Wheel.WheelStates;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Rotation;

public class Slot421RelativeRotationAdjustState : RotationAdjustState
{
    private float _stopAngle;
    private int _decelerateDuration;
    /// <summary>
    /// The stop distance is measured from the sector's start angle to the accelerate distance for
    /// _decelerateDuration, wrapped into a single circle.
    /// </summary>
    protected override float StopDistanceAngle => WheelUtils.GetDistance(_stopAngle, WheelUtils.AsCircleAngle(GetAccelerateDistance(_decelerateDuration)));
    
    public override void PrepareAction(float currentAngle, IWheelSector stopSector)
    {
        // Only the sector's start angle is kept, not its end or middle.
        _stopAngle = stopSector.Segment.StartAngle;
        
        base.PrepareAction(currentAngle, stopSector);
    }

    public Slot421RelativeRotationAdjustState WithDecelerateDuration(int decelerateDuration)
    {
        _decelerateDuration = decelerateDuration;
        return this;
    }
    
    protected override void VerifyState()
    {
        base.VerifyState();
        
        // Zero also means the value was never set, so zero is rejected as unassigned.
        if (_decelerateDuration == 0)
        {
            ThrowIsNotAssigned(nameof(_decelerateDuration));
        }
    }
}
