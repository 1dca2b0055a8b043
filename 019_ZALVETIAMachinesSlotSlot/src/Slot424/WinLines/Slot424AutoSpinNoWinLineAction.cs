/*
 * Win-line presentation for auto spins. It builds every line's blink sequence from the base class
 * and plays each one once, all in parallel, instead of repeating them. The blink sound starts
 * before the lines and stops only after the last one finishes, so the sound lasts as long as the
 * lines do.
 */
using System.Collections.Generic;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.MultiEngine;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Ext.Actions;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.WinLines;

internal class Slot424AutoSpinNoWinLineAction : Slot424RegularSpinWinLineAction
{
    public Slot424AutoSpinNoWinLineAction(ISpinConfig config, IMultiReelEngine reelEngines, List<List<int>> viewReels, IMultiEngineResponseHolder responseHolder,
        IMultiEngineReelsLinesObject lineRenderer, SoundPlayerNode blinkSound, string animation) : base(config, reelEngines, viewReels, responseHolder, lineRenderer, blinkSound, animation)
    {
    }

    protected override AbstractIntervalAction Build()
    {
        var lines = AllLineBlinkAction();
        // With no winning icons there is nothing to show, and the sound is never started.
        if (lines.IsNullOrEmpty())
        {
            return new EmptyIntervalAction();
        }

        var parallelInterval = new ParallelInterval(lines);
        // A single skippable series wraps sound start, lines and sound stop. Play and stop
        // therefore always pair up around the parallel block.
        return new SkippableSeriesAction(new List<AbstractIntervalAction>
        {
            new PlaySoundAction(BlinkSound),
            parallelInterval,
            new StopSoundAction(BlinkSound)
        });
    }
}
