using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.ScatterGameSelector
{
    /// <summary>The scatter selection the player made: the server's choices, the one picked, what it gives and how much.</summary>
    public class GameSelected
    {
        /// <summary>No selection (the server gave no answer): FeaturedType.None.</summary>
        public GameSelected()
        {
        }

        public GameSelected(List<ScatterInfo> scatterInfos, int selectedIndex)
        {
            ScatterInfos = scatterInfos;
            SelectedIndex = selectedIndex;
        }

        public List<ScatterInfo> ScatterInfos { get; }

        public int SelectedIndex { get; }

        public ScatterInfo SelectedInfo => ScatterInfos?[SelectedIndex];

        public FeaturedType Type { get; set; }

        /// <summary>The coins won, or the number of free spins or respins.</summary>
        public double TotalWin { get; set; }
    }
}
