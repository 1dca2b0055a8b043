using System.Collections.Generic;

namespace ReelsEngine.BaseGame.ReelNetAPI
{
    /// <summary>
    /// Values holds untyped items whose meaning depends on TriggerType.
    /// </summary>
    public class FeatureMessage
    {
        public int TriggerId;

        public List<object> Values;

        public string TriggerType;

        public int WinType;

        /// <summary>A scatter choice's free spins and their multiplier, as the older video slots read them (18).</summary>
        public int freeSpins;

        public int freeSpinsMultiplier;
    }
}
