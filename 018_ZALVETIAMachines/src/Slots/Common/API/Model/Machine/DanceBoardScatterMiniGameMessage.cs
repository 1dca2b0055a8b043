using System.Collections.Generic;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>
    /// The server's answer to a dance board's dice throw (machine 212's): the features the landing point may give, the
    /// one chosen (its choose), the steps the character makes and the feature that starts (field names invented: no file names them).
    /// </summary>
    public class DanceBoardScatterMiniGameMessage : ScatterMiniGameMessage
    {
        public List<int> featureIds;
        public int characterSteps;
        public int featureIdToStart = -1;
    }
}
