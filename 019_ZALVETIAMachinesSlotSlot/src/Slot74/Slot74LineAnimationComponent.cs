using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Lines;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot74
{
    /// <summary>
    /// The single win line of machine 74's presentation: drawn and held before it blinks (the action plan's win sound waits for the same time).
    /// </summary>
    public class Slot74LineAnimationComponent : EnvironmentComponent
    {
        /// <summary>How long the line's own animation runs (in milliseconds).</summary>
        private const float LineActionDuration = 500f;

        public static float GetLineActionDuration()
        {
            return LineActionDuration;
        }

        /// <summary>The line drawn over its icons (they play their own animation) and held for the line's duration.</summary>
        public AbstractIntervalAction CreateLineAnimation(List<IconIndex> icons, ColoringLine line)
        {
            return new SequenceInterval(
                ActionPlans.Line.AddLinesToDraw(MachineEnvironment.LineRenderObject, new List<ColoringLine> { line }),
                ActionPlans.Delay(LineActionDuration));
        }
    }
}
