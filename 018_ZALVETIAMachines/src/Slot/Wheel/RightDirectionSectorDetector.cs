namespace ZALVETIA.Machines.Slot.Wheel
{
    using System.Collections.Generic;

    /// <summary>
    /// For a wheel turning right (its angle growing): a sector is entered at its start angle, so a sector holds the
    /// angles from its start up to, not with, its end.
    /// </summary>
    public class RightDirectionSectorDetector : ISectorDetector
    {
        public IWheelSector Detect(float angle, IReadOnlyList<IWheelSector> sectors)
        {
            var circleAngle = WheelUtils.AsCircleAngle(angle);
            foreach (var sector in sectors)
            {
                if (sector.Segment.StartAngle <= circleAngle && circleAngle < sector.Segment.EndAngle)
                {
                    return sector;
                }
            }

            return null;
        }
    }
}
