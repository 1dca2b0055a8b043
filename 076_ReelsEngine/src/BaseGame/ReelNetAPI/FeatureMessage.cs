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
    }
}
