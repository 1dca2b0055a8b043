namespace ZALVETIA.Machines.Slot.Wheel
{
    using System.Collections.Generic;
    using System.Linq;
    using SectorContent;

    /// <summary>
    /// Lays sectors around a wheel in the order they are added, each as wide as its cells; the cells of all sectors
    /// share the turn evenly.
    /// </summary>
    public abstract class WheelSectorBuilderBase
    {
        private readonly List<KeyValuePair<float, IWheelSectorContent>> _sectors = new List<KeyValuePair<float, IWheelSectorContent>>();

        public WheelSectorBuilderBase AddSector(float cellCount, IWheelSectorContent content)
        {
            _sectors.Add(new KeyValuePair<float, IWheelSectorContent>(cellCount, content));
            return this;
        }

        public IReadOnlyList<IWheelSector> Build()
        {
            var cellAngle = 360f / _sectors.Sum(s => s.Key);
            var sectors = new List<IWheelSector>(_sectors.Count);
            var cells = 0f;
            for (var i = 0; i < _sectors.Count; i++)
            {
                var start = cells * cellAngle;
                cells += _sectors[i].Key;
                sectors.Add(new WheelSector(i, CreateSegment(start, cells * cellAngle), _sectors[i].Value));
            }

            return sectors;
        }

        /// <summary>The sector's segment from the angles its cells take counted from the wheel's start.</summary>
        protected abstract WheelSegment CreateSegment(float startAngle, float endAngle);
    }
}
