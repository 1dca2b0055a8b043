using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>The server's answer to a scatter selection: what each choice would have won and the features it gives.</summary>
    public class ScatterMiniGameMessage
    {
        public List<long> possibleWins;
        public List<FeatureMessage> fatures;
    }
}
