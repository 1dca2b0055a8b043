using System;

namespace Slots.Common.Machines
{
    /// <summary>A plugin's count changed (coins won, experience, its multiplier); IsWin marks coins won.</summary>
    public class CountChangedEventArgs : EventArgs
    {
        public CountChangedEventArgs(double count, bool isWin)
        {
            Count = count;
            IsWin = isWin;
        }

        public double Count { get; }

        public bool IsWin { get; }
    }
}
