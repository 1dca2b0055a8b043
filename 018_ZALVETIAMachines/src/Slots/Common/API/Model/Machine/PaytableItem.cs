using System.Collections.Generic;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>One icon of the pay table and what it pays.</summary>
    public class PaytableItem
    {
        public int id;
        public string name;
        public List<int> prizes;
    }
}
