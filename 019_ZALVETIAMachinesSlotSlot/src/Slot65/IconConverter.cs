/*
 * Replaces, in place, every cell of a reel grid that equals a given icon id with a randomly chosen
 * id; a null grid is left unchanged.
 */
using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot65
{
    static class IconConverter
    {
        static Random _random = new Random();

        public static void ConvertIcons(List<List<int>> viewReels, int id)
        {
            if (viewReels == null)
                return;
            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    if (viewReels[i][j] == id)
                    {
                        // The upper bound of Random.Next is exclusive, so each matching cell
                        // independently becomes 8, 9, 10 or 11.
                        viewReels[i][j] = _random.Next(8, 12);
                    }
                }
            }
        }
    }
}
