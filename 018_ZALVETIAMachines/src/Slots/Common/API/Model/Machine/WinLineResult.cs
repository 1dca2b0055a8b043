using System.Collections.Generic;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>A winning line of a spin: the line (0 for a win that is no line), the icons on it, what it pays and what it triggers.</summary>
    public class WinLineResult
    {
        public int lineId;
        public List<int> icons;
        public long winAmount;
        public bool scatter;
        public bool bonus;
        public bool wild;
    }
}
