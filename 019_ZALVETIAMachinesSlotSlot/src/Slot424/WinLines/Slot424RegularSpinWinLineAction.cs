/*
 * Builds the win-line presentation for a regular spin across several reel engines.
 * AllLineBlinkAction makes one skippable series per winning icon: start the icon's animation,
 * blink that engine's line renderer, then stop the animation. Build wraps each series in a
 * RepeatInterval and runs them all in parallel. Next to them runs a separate sound track of play,
 * delay for the configured blink duration, and stop. Skip ends the whole action.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Actions;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.MultiEngine;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Ext.Actions;
using Evtero.Scene.V3;
using Slots.Common.Utils;
using ReelsEngine.V2ToV3Migration;
using TimedIntervalAction = Evtero.Actions.Interval.TimedIntervalAction;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.WinLines;

public class Slot424RegularSpinWinLineAction : BaseAction, ISkippableAction
{
    private readonly IMultiEngineReelsLinesObject _lineRenderer;
    /// <summary>
    /// Protected so derived actions can place the same sound differently around the lines.
    /// </summary>
    protected readonly SoundPlayerNode BlinkSound;
    private readonly ISpinConfig _config;
    private readonly IMultiReelEngine _reelEngines;
    private readonly List<List<int>> _viewReels;
    private readonly IMultiEngineResponseHolder _responseHolder;
    private readonly string _animation;

    public Slot424RegularSpinWinLineAction(ISpinConfig config, IMultiReelEngine reelEngines, List<List<int>> viewReels, IMultiEngineResponseHolder responseHolder, IMultiEngineReelsLinesObject lineRenderer, SoundPlayerNode blinkSound, string animation)
    {
        _config = config;
        _reelEngines = reelEngines;
        _viewReels = viewReels;
        _responseHolder = responseHolder;
        // A null animation name becomes the empty string, so the later name lookups and the start
        // and stop calls always get a string.
        _animation = animation ?? string.Empty;
        _lineRenderer = lineRenderer;
        BlinkSound = blinkSound;
    }

    protected override AbstractIntervalAction Build()
    {
        // The list is built before the check, so an empty result from AllLineBlinkAction gives an
        // empty list here.
        var repeatableLines = AllLineBlinkAction().Select(a => new RepeatInterval(a, 0)).ToList();
        if (repeatableLines.IsNullOrEmpty())
        {
            return new EmptyIntervalAction();
        }

        // The sound runs on its own timer of BlinkDuration, not on the length of the line actions
        // it plays beside.
        var soundAndDelay = new SequenceInterval(
            new PlaySoundAction(BlinkSound),
            new DelayAction(_config.BlinkDuration),
            new StopSoundAction(BlinkSound));

        return new ParallelInterval(
            new SkippableSeriesAction(new AbstractIntervalAction[] { soundAndDelay }),
            new SkippableSeriesAction(new AbstractIntervalAction[] { new ParallelInterval(repeatableLines) }));
    }

    /// <summary>
    /// The response's SubWinLines is indexed by engine index, so it needs at least one entry per
    /// reel engine up to the last active one.
    /// </summary>
    protected List<AbstractIntervalAction> AllLineBlinkAction()
    {
        var allLines = new List<AbstractIntervalAction>();
        
        for (var engineIndex = 0; engineIndex < _reelEngines.ReelEngines.Count; engineIndex++)
        {
            var reelEngine = _reelEngines.ReelEngines[engineIndex];

            // Inactive engines add nothing, even if the response lists win lines for them.
            if (!reelEngine.Active)
                continue;
            
            // Each icon of a win line gets its own series. A line with 5 icons gives 5 series,
            // each blinking the same engine's line renderer.
            foreach (var subWinLine in _responseHolder.SubWinLines[engineIndex])
            {
                if (subWinLine.IconsIndexes.IsNullOrEmpty())
                    continue;
                
                foreach (var iconIndex in subWinLine.IconsIndexes)
                {
                    var reelIndex = 0;
                    
                    var reelLineAction = new List<AbstractIntervalAction>();
                    
                    // The grid position is mapped through the view reels to a drawable index and a
                    // line (row) index. The drawable index is used to read the icon model, and the
                    // line index is used to find the stopped entity.
                    var index = _viewReels.GetIndex(iconIndex);
                    var icon = reelEngine.IconModel.Icon(index.DrawableIndex, true!, 0);
            
                    // The animation length is read from the icon model when the action is built,
                    // not when it plays.
                    var duration = icon.GetAnimation(_animation).DurationInMilliseconds;

                    reelLineAction.Add(StartAnimationOnIcon(reelEngine, reelIndex, index.Line));
                        
                    var lineBlinkAction = new LineBlinkAction(_lineRenderer.MultiLinesRenderObjects[engineIndex], _config.BlinkDuration, _config.BlinkIterations);
                    // When the animation has a positive duration, the blink runs inside a
                    // TimedIntervalAction of that length. When it does not, the blink runs on its
                    // own configured duration and iterations.
                    reelLineAction.Add(duration > 0 ? new TimedIntervalAction(lineBlinkAction, duration) : lineBlinkAction);
                        
                    reelLineAction.Add(StopAnimationOnIcon(reelEngine, reelIndex, index.Line));
                
                    allLines.Add(new SkippableSeriesAction(reelLineAction));
                }
            }
        }

        return allLines;
    }

    /// <summary>
    /// Ends the running action rather than jumping each part to its final state.
    /// </summary>
    public void Skip()
    {
        End();
    }
    
    /// <summary>
    /// The FuncIntervalAction puts off the entity lookup until the step runs, so it finds whatever
    /// entity is stopped at that row at that moment. Derived classes can override how the animation
    /// starts.
    /// </summary>
    protected virtual AbstractIntervalAction StartAnimationOnIcon(IReelEngine reelEngine, int reelIndex, int lineIndex)
    {
        return new FuncIntervalAction(() =>
        {
            var stopedIcon = reelEngine.GetStopedEntity(0, lineIndex);
            reelEngine.StartAnimation(stopedIcon, _animation);
        });
    }
    
    /// <summary>
    /// Mirrors StartAnimationOnIcon with the same lookup and animation name, so the animation that
    /// was started is the one that is stopped.
    /// </summary>
    protected virtual AbstractIntervalAction StopAnimationOnIcon(IReelEngine reelEngine, int reelIndex, int lineIndex)
    {
        return new FuncIntervalAction(() =>
        {
            var stopedIcon = reelEngine.GetStopedEntity(0, lineIndex);
            reelEngine.StopAnimation(stopedIcon, _animation);
        });
    }
}
