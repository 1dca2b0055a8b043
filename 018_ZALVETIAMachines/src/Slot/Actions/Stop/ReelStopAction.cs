using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Actions.Stop
{
    /// <summary>One reel is told to stop on its icons (it lands a moment later).</summary>
    public class ReelStopAction : BaseAction
    {
        private readonly ReelEngine _engine;
        private readonly int _reel;
        private readonly IList<int> _icons;

        public ReelStopAction(ReelEngine engine, int reel, IList<int> icons)
        {
            _engine = engine;
            _reel = reel;
            _icons = icons;
        }

        protected override AbstractIntervalAction Build()
        {
            return new FuncIntervalAction(() => _engine.Stop(_reel, _icons), true);
        }
    }
}
