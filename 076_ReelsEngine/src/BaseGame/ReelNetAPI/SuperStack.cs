/*
 * Plain data: a list of icon positions, a WinIcon integer and a Multiplier.
 */
using System.Collections.Generic;

namespace ReelsEngine.BaseGame.ReelNetAPI
{
    public class SuperStack
    {
        public List<int> IconPositions;

        public int WinIcon;

        public int Multiplier;
    }
}
