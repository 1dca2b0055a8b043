/*
 * Keeps a hit count for each of five jackpots, with the counter chosen by an icon's absolute value
 * minus one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.MiniGame125
{
    public class WinProgress
    {
        private readonly int[] _steps = new int[5];

        public List<int> GetSteps()
        {
            return _steps.ToList();
        }

        public int GetStep(int id)
        {
            return _steps[id];
        }

        public static int GetWinId(long icon)
        {
            // Icons 1 and -1 both give 0, and 5 or -5 gives 4, the last counter.
            return Math.Abs((int)icon) - 1;
        }

        public int Readin(BonusLevelResponse response)
        {
            var winId = GetWinId((int)response.levelAmount);

            _steps[winId]++;
            return winId;
        }
    }
}
