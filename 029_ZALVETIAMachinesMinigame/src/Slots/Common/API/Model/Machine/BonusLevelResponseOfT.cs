using System.Collections.Generic;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>A bonus level response that also carries the game's prize table.</summary>
    public class BonusLevelResponse<T> : BonusLevelResponse
    {
        public List<T> bonusPrizeMessages;
    }
}
