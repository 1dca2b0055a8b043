/*
 * Customizes the base action-plan builder for this machine: stopping an anticipated spin,
 * animating scatter and line wins, and outlining the symbols of a win line. Each build method
 * returns an Evtero interval action, mostly a SequenceInterval whose steps run in order. Symbol
 * positions arrive as flat indexes that are split into reel and row with reelCount. Ids read from
 * viewReels go through FixDrawableId before they are put into IconIndex entries.
 */
using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.ReelsSceneObjects;
using Evtero;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using System.Linq;
using Evtero.Graphics.Primitives;
using AbstractIntervalAction = Evtero.Actions.Interval.AbstractIntervalAction;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot88
{
  internal class Slot88ActionPlanBuilder : BaseActionPlanBuilder
  {
    public Slot88ActionPlanBuilder(ReelEngine engine, ILineModel lineModel,
        IReelsLinesObject lineRenderer, string animationName,
        IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator,
        List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
        : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
    {
    }

    /// <summary>
    /// Runs this machine's own anticipation stop plan, and only after it completes fades out the
    /// start-spin sound, so that sound keeps playing while the reels stop.
    /// </summary>
    public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
    {
      return new SequenceInterval(new List<AbstractIntervalAction>
        {
          Slot88ActionPlans.Spin.AnticipationSpinStop(engine, viewReels, config, spinConfig, anticipatorActivator, sounds),
          ReelsEngine.BaseGame.ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound())
        });
    }

    /// <summary>
    /// Builds two animation batches. The first holds every paying line except line index 0 and is
    /// also passed to BuildWildAnimations; the second outlines each line-0 symbol in yellow. Win
    /// line indexes are 1-based here, so index n maps to model line n - 1.
    /// </summary>
    public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines,
        List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
    {
      var annotation = new AnimationLinesData();
      var linesWithScatter = new AnimationLinesDataItem();
      foreach (var winline in winLines.Where(winline => winline.LineIndex != 0))
        linesWithScatter.LinesBatch.Add(lineModel.GetLine(winline.LineIndex - 1));
      annotation.Add(linesWithScatter);

      // Stays null when free spins are active or no win has line index 0, which leaves the second
      // batch empty; the list is created whenever a line-0 win exists, so AddRange below never
      // runs on null.
      List<int> scatterIcons = null;
      if (!Slot88HorseAnimComponent.GetFreeSpinsState())
      {
        if (winLines.Exists(line => line.LineIndex == 0))
          scatterIcons = new List<int>();
        for (int i = 0; i < winLines.Count; i++)
          if (winLines[i].LineIndex == 0)
            scatterIcons.AddRange(winLines[i].IconsIndexes);
      }

      var lineAction = new List<AbstractIntervalAction>();
      var scatterAction = new List<AbstractIntervalAction>();
      BuildWildAnimations(viewReels, winLines, annotation, lineAction, scatterAction, linesWithScatter);

      // A fresh item is needed because the first one was already added to annotation and handed to
      // BuildWildAnimations.
      linesWithScatter = new AnimationLinesDataItem();

      if (scatterIcons != null)
      {
        foreach (var scatterId in scatterIcons)
        {
          linesWithScatter.LinesBatch.Add(new ColoringLine(Color.Yellow, lineModel.GetSymbolBoundLine(scatterId).Line));
          // Flat indexes are row-major: with a reelCount of 5, index 7 gives reel 2 and row 1.
          var reel = scatterId % reelCount;
          var index = scatterId / reelCount;

          var viewId = FixDrawableId(viewReels[reel][index]);
          linesWithScatter.IconsBatch.Add(new IconIndex(reel, index, viewId, true));
        }
      }
      annotation.Add(linesWithScatter);

      return new SequenceInterval(MakeCustomSequenceActions(viewReels, lineAction, scatterAction, annotation, config,
        sounds, config.BlinkIterations).ToList());
    }

    /// <summary>
    /// Splits one win line into a bound outline for each winning symbol, colored like the model
    /// line, plus a white polyline of the original width from which each symbol's segment has been
    /// cut by lineExcluder.
    /// </summary>
    protected override AnimationLinesDataItem MakeExcludedLineDataItem(Line winLine,
        List<List<int>> viewReels, int wildIconIndex = -1)
    {
      var lineAnimation = new AnimationLinesDataItem();
      var lineIndex = winLine.LineIndex - 1;
      var linePoints = lineModel.GetLineData(lineIndex);
      var line = lineModel.GetLine(lineIndex).Line;

      var color = line.Vertices[0].Color;
      var width = line.Width;

      foreach (var iconIndex in winLine.IconsIndexes)
      {
        var reel = iconIndex % reelCount;
        var index = iconIndex / reelCount;

        var viewId = FixDrawableId(viewReels[reel][index]);
        var reelSize = viewReels[reel].Count;
        // A symbol counts as a bound wild only when its mapped id equals wildIconIndex and
        // WildEnumerator.WildSize equals the reel's visible height; with the default of -1 that
        // needs a mapped id of -1. Such a symbol gets false in its IconIndex, and GetBoundParams
        // receives isBoundWild as true.
        var isBoundWild = viewId == wildIconIndex && WildEnumerator.WildSize == reelSize;
        lineAnimation.IconsBatch.Add(new IconIndex(reel, index, viewId, !isBoundWild));
        var args = GetBoundParams(isBoundWild, reel, iconIndex, viewId);
        args.Item1.Color = color;

        // Exclusion is cumulative: linePoints is reassigned on each pass, so the final polyline
        // lacks every symbol's segment.
        linePoints = lineExcluder.Exclude(linePoints, args.Item2);
        lineAnimation.LinesBatch.Add(new ColoringLine(args.Item1));
      }
      lineAnimation.LinesBatch.Add(new ColoringLine(Color.White,
          new Polyline(linePoints.Points, width, false)));

      return lineAnimation;
    }

    /// <summary>
    /// Maps raw symbol ids onto drawable ids by range: 17 to 27 move down by 15, 28 and 29 by 28,
    /// 30 and above by 30, and ids up to 16 pass through; for example 20 gives 5, 29 gives 1 and 33
    /// gives 3.
    /// </summary>
    private int FixDrawableId(int id)
    {
      var viewId = id;
      if (id > 16 && id < 28)
        viewId = id - 15;
      else if (id > 27 && id < 30)
        viewId = id - 28;
      else if (id > 29)
        viewId = id - 30;
      return viewId;
    }
  }
}
