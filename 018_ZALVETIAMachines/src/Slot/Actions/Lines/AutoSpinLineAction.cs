using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Actions.Lines
{
    /// <summary>An auto spin's win: all its lines blink once with the win sound, so the next spin follows; without a win the configured pause.</summary>
    public class AutoSpinLineAction : LineActionBase
    {
        public AutoSpinLineAction(ReelEngine engine, IEnumerable<Line> winLines, ILineModel lineModel,
            IReelsLinesObject lineRenderer, ISpinConfig config, ISoundPlayerWrapper winSound)
            : base(engine, null, winLines, lineModel, lineRenderer, config, null, winSound)
        {
        }

        protected override AbstractIntervalAction Build()
        {
            if (WinLines.Length == 0)
                return NoWinAction();
            return new SequenceInterval(Sound(WinSound, true), AllLineBlinkAction(false), Sound(WinSound, false));
        }
    }
}
