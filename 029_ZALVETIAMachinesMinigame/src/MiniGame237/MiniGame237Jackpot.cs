/*
 * Named jackpot with two prize ids and a counter that starts at zero and grows by one on each
 * Increase call.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Minigame.MiniGame237
{
    public class MiniGame237Jackpot
    {
        public string Name { get; }

        public IReadOnlyList<int> PrizeIds { get; }

        public int Count { get; private set; }

        public MiniGame237Jackpot(string name, int firstId, int secondId)
        {
            Name = name;
            PrizeIds = new[] { firstId, secondId };
        }

        public void Increase()
        {
            Count++;
        }
    }
}
