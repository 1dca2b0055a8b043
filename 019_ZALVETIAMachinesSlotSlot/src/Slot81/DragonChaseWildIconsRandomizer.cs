/*
 * Splits wild cell ids between the blue and red dragons, randomly in double mode; both lists
 * accumulate until Clear.
 */
using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot81
{
    internal class DragonChaseWildIconsRandomizer
    {
        private readonly Random _random = new Random();

        public DragonChaseWildIconsRandomizer()
        {
            BlueIcons = new List<int>();
            RedIcons = new List<int>();
        }

        public List<int> BlueIcons { get; private set; }
        public List<int> RedIcons { get; private set; }

        public void Clear()
        {
            BlueIcons.Clear();
            RedIcons.Clear();
        }

        /// <summary>
        /// Double mode first moves one random id to each colour, so with two or more ids each
        /// colour gets at least one, then assigns the rest by coin flip. It removes ids from the
        /// list it is given. Otherwise BlueIcons becomes that list itself.
        /// </summary>
        public void Run(List<int> icons, bool isDouble)
        {
            if (isDouble)
            {
                var blue = icons[_random.Next(0, icons.Count)];
                BlueIcons.Add(blue);
                icons.Remove(blue);

                var red = icons[_random.Next(0, icons.Count)];
                RedIcons.Add(red);
                icons.Remove(red);

                for (var i = 0; i < icons.Count; i++)
                {
                    if (_random.Next(0, 2) == 1)
                        RedIcons.Add(icons[i]);
                    else
                        BlueIcons.Add(icons[i]);
                }
            }
            else
                BlueIcons = icons;

        }
    }
}
