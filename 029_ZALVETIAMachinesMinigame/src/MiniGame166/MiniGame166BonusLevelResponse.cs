using System.Collections.Generic;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.MiniGame166
{
    /// <summary>The progressive bonus's answer: its wheels and the boosts behind the picks.</summary>
    public class MiniGame166BonusLevelResponse : BonusLevelResponse
    {
        public List<WheelItem> wheelMessages;

        public List<MiniGame166BoostMessage> bonusGameBoostMessages;
    }

    /// <summary>A boost a pick may reveal: its kind and value.</summary>
    public class MiniGame166BoostMessage
    {
        public int id;

        public string boostType;

        public double boostValue;
    }
}
