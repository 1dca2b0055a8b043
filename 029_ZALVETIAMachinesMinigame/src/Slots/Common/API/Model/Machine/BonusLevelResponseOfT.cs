using System;
using System.Collections.Generic;
using System.Linq;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>A bonus level response that also carries the game's prize table.</summary>
    public class BonusLevelResponse<T> : BonusLevelResponse
    {
        public List<T> bonusPrizeMessages;

        /// <summary>The first prize of the table that matches; the default when none does.</summary>
        public T GetPrizeMessage(Func<T, bool> predicate)
        {
            return bonusPrizeMessages == null ? default(T) : bonusPrizeMessages.FirstOrDefault(predicate);
        }
    }
}
