namespace ZALVETIA.Machines.Slot.Wheel
{
    using System.Collections.Generic;

    /// <summary>
    /// For a wheel turning left (its angle falling): a sector is entered at its end angle, so a sector holds the
    /// angles after its start up to and with its end (0 counts as 360).
    /// </summary>
    public class LeftDirectionSectorDetector : ISectorDetector
    {
        public IWheelSector Detect(float angle, IReadOnlyList<IWheelSector> sectors)
        {
            var circleAngle = WheelUtils.AsCircleAngle(angle);
            if (circleAngle == 0f)
            {
                circleAngle = 360f;
            }

            foreach (var sector in sectors)
            {
                if (sector.Segment.StartAngle < circleAngle && circleAngle <= sector.Segment.EndAngle)
                {
                    return sector;
                }
            }

            return null;
        }
    }
}
