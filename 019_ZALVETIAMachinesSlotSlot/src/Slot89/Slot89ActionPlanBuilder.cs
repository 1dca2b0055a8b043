/*
 * Extends the JekyllsJackpot action-plan builder so that fast cash wins update the footer in two
 * steps. The line animation method splits the win lines into fast cash and ordinary lines. It
 * shows the fast cash total before the fast cash animation and the combined total after it.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.ReelsSceneObjects;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using Evtero.Actions;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot77;

namespace ZALVETIA.Machines.Slot.Slot.Slot89
{
  internal class Slot89ActionPlanBuilder : JekyllsJackpotActionPlanBuilder
  {
    FooterComponent _footerComponent;

    public Slot89ActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName,
        IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
        IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator,
        JekyllsJackpotFastCashLineAnimator fastCashLineAnimator, FooterComponent footerComponent)
        : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator,
        null, fastCashLineAnimator)
    {
      _footerComponent = footerComponent;
    }

    /// <summary>
    /// Writes an amount into the footer's win field; the second argument is always 0 from here.
    /// </summary>
    void SetWin(long win)
    {
      _footerComponent.Footer.SetWin(win, 0);
    }

    /// <summary>
    /// For example, fast cash lines paying 100 and ordinary lines paying 50 show 100 during the
    /// fast cash animation and 150 afterwards. With no fast cash lines, only the step showing 150
    /// is returned and no animation plays.
    /// </summary>
    protected override AbstractIntervalAction BuildFastCashLineAnimation(IEnumerable<Line> winLines,
        List<List<int>> viewReels, IReelSoundModel soundModel, ISpinConfig config)
    {
      var fastCashWinLines = winLines.Where(IsFastCashLine).ToList();
      var ordinaryWinLines = winLines.Where(line => !IsFastCashLine(line)).ToList();

      var fastCashWinLinesTotalWin = fastCashWinLines.Sum(x => x.WinAmount);
      var ordinaryWinLinesTotalWin = ordinaryWinLines.Sum(x => x.WinAmount);

      var setFastCashWin = new FuncIntervalAction(() => SetWin(fastCashWinLinesTotalWin), true);
      var setTotalWin = new FuncIntervalAction(() => SetWin(fastCashWinLinesTotalWin + ordinaryWinLinesTotalWin), true);

      if (fastCashWinLines.Count > 0)
      {
        var fastCashLineAnimation = _fastCashLineAnimator.BuildFastCashLineAnimation(fastCashWinLines,
            viewReels, soundModel, config);
        return new SequenceInterval(setFastCashWin, fastCashLineAnimation, setTotalWin);
      }
      return setTotalWin;
    }
  }
}
