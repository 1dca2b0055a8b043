/*
 * Picks random icon ids either from a contiguous range or from a given list. It draws repeatedly
 * until a candidate passes the caller's selector and, in list mode, is in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot134
{
    public class RandomIconHelper
    {
        private readonly int _startIconId;
        private readonly int _maxIconId;
        private readonly IList<int> _icons;
        private readonly Random _random = new Random();

        public RandomIconHelper(int startIconId, int iconsCount)
        {
            _startIconId = startIconId;
            // Random.Next excludes its upper bound, so ids run from start to start + count - 1;
            // with count 0, Next returns start.
            _maxIconId = _startIconId + iconsCount;
        }

        public RandomIconHelper(IList<int> icons)
        {
            _startIconId = icons.Min();
            // The +1 keeps the largest id reachable; an empty list makes Min throw.
            _maxIconId = icons.Max() + 1;
            _icons = icons;
        }

        public int GetRandomIcon()
        {
            return GetRandomIcon(i => true);
        }

        public int GetRandomIcon(Func<int, bool> selector)
        {
            int result;
            do
            {
                result = _random.Next(_startIconId, _maxIconId);
            } while (!selector(result) || !IsValidIcon(result));
            return result;
        }

        private bool IsValidIcon(int icon)
        {
            return _icons == null || _icons.Contains(icon);
        }
    }
}
