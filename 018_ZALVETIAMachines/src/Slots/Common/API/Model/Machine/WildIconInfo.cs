using System.Collections.Generic;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>The cells (flat indexes) where a spin put wilds.</summary>
    public class WildIconInfo
    {
        public List<int> wildIds;
    }
}
