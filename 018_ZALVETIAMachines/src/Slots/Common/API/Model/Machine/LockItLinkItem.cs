using System.Collections.Generic;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>A lock-it-link bonus's locked stack: the cells it covers (the view's cells row by row) and what it pays.</summary>
    public class LockItLinkItem
    {
        public List<int> positions = new List<int>();
        public double reward;
    }
}
