/*
 * Builds, in one pass before any reel stops, the whole stop sequence for an anticipated spin from
 * the final symbols already known in viewReels. Reels stop left to right, each after a delay. Once
 * a reel listed for an anticipator shows its icon or the wild, later reels speed up and that
 * anticipator's animation and sound start; when a later listed reel shows neither, speed is
 * restored and the anticipation is wound down. All decisions use counters evaluated while
 * building, so the steps in spinPlan only replay them. A stop-sound handler is attached as the
 * first step and detached as the last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using AbstractIntervalAction = Evtero.Actions.Interval.AbstractIntervalAction;

namespace ZALVETIA.Machines.Slot.Slot.Slot88
{
  public static class Slot88ActionPlans
  {
    public static class Spin
    {
      /// <summary>
      /// Symbol id counted toward every anticipator as if it were that anticipator's own icon.
      /// </summary>
      private const int WildIcon = 0;

      public static AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels,
          IAnticipationConfig config, ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators,
          IReelSoundModel sounds)
      {
        var anticipatorSum = new int[config.AnticipationIcons.Length];
        // Per anticipator, the number of symbols seen so far on its reels that equal its icon or
        // WildIcon; despite the name it counts matches, and every later decision reads it.
        var anticipatorMissesSum = new int[config.AnticipationIcons.Length];
        var anticipationStarted = false;
        // Becomes true on the first listed reel that shows no match and is never reset; after that
        // no new anticipation starts, and every later listed reel gets a wind-down block.
        bool hasAnticipation = false;
        var spinPlan = new List<AbstractIntervalAction>();

        var velocity = new Evtero.Vector2D(0, (float)config.AnticipatedSpinSpeed);

        // Plays the reel-stop sound on each ReelDirectionChange; without the final unsubscribe
        // step each built plan would leave one more handler attached.
        Action<int> playstop = delegate
          { sounds.GetStopReelSound()?.Play(); };

        spinPlan.Add(new FuncIntervalAction(() =>
        {
          engine.ReelDirectionChange += playstop;
        }, true));

        for (var reel = 0; reel < viewReels.Count; reel++)
        {
          // Copies the loop variable because the lambdas built in this iteration run after the for
          // loop has moved on; a shared loop variable would give them all its last value.
          var closureReel = reel;

          // Index of this reel's delay step, kept so the delay can be replaced once an anticipator
          // already has a match.
          var actionPlanCounter = spinPlan.Count;

          spinPlan.Add(ReelsEngine.BaseGame.ActionPlans.Delay((float)spinConfig.SpinStopDelay));

          spinPlan.Add(new FuncIntervalAction(() =>
          {
            engine.Stop(closureReel, viewReels[closureReel]);
          }, true));

          // Position right after this reel's stop call; the acceleration sequence is inserted
          // here, so it comes before the activator and wind-down steps appended for this reel.
          var forvardsActionPlansId = spinPlan.Count;

          for (var anticipatorNum = 0;
                anticipatorNum < config.AnticipationIcons.Length;
                anticipatorNum += 1)
          {
            var closureAnticipator = anticipatorNum;
            if (System.Array.IndexOf(config.AnticipationReels[closureAnticipator], closureReel) != -1)
            {
              anticipatorSum[closureAnticipator]++;

              // A reel that follows a match waits ContinueDurationAnticipating instead of
              // SpinStopDelay before its stop call.
              if (anticipatorMissesSum[closureAnticipator] >= 1 && !hasAnticipation)
              {
                spinPlan[actionPlanCounter] =
                    ReelsEngine.BaseGame.ActionPlans.Delay((float)config.ContinueDurationAnticipating);
              }
              if ((viewReels[closureReel].Contains(config.AnticipationIcons[closureAnticipator])
                  || viewReels[closureReel].Contains(WildIcon)) && !hasAnticipation)
              {
                anticipationStarted = true;
                // Counts the matches on this reel; for example, a reel showing the icon once and
                // WildIcon once adds 2.
                anticipatorMissesSum[closureAnticipator] +=
                    viewReels[closureReel].Count(item =>
                        item == config.AnticipationIcons[anticipatorNum] || item == WildIcon);

                // Waits for this reel to stop, plays the acceleration sound, then moves every
                // later reel to AnticipatedSpinSpeed over AcceleratedDuration.
                var line = new List<AbstractIntervalAction>{
                    ReelsEngine.BaseGame.ActionPlans.Spin.WaitForStopReel(engine, closureReel),
                    ReelsEngine.BaseGame.ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()),
                    new FuncIntervalAction(()=>
                    {
                      for (int i = closureReel + 1; i < engine.ReelConfig.ReelCount; i++)
                          engine.ChangeVelocity(i, velocity, (float)config.AcceleratedDuration);
                    }, true)
                  };
                spinPlan.Insert(forvardsActionPlansId, new SequenceInterval(line));

                var closureAnticipatorNum = anticipatorNum;
                spinPlan.Add(new FuncIntervalAction(() =>
                {
                  anticipatorActivators[closureAnticipatorNum].Start(closureReel,
                        closureAnticipator, -1,
                        config.
                        AnticipationIcons[closureAnticipator]);
                  sounds.GetAnticipatorSound(closureReel,
                        closureAnticipator)?.Play();
                }, true));
              }
              else
              {
                // First mismatch after an anticipation began: this reel and all later ones return
                // to SpinSpeed, and since hasAnticipation is set right after, this step is
                // appended only once.
                if (!hasAnticipation && anticipationStarted)
                {
                  spinPlan.Add(new FuncIntervalAction(() =>
                  {
                    for (int i = closureReel; i < engine.ReelConfig.ReelCount; i++)
                    {
                        engine.ChangeVelocity(i, new Vector2D(0, (float)spinConfig.SpinSpeed),
                            (float)config.AcceleratedDuration);
                    }
                  }, true));
                }

                hasAnticipation = true;
              }

              // Wind-down runs when the last reel leaves a non-zero count below MinIconsForWin[0],
              // when reel index 3 leaves a count below MinIconsForWin[0] minus 4, or whenever
              // hasAnticipation is set; with a minimum of 6, reel 3 qualifies at 0 or 1 matches.
              // The non-short-circuit | gives the same result as || here, since neither side has
              // side effects.
              if ((viewReels.Count - 1 == closureReel
                     && anticipatorMissesSum[closureAnticipator] <
                     config.MinIconsForWin[0]
                     && anticipatorMissesSum[closureAnticipator] != 0
                     || (closureReel == 3
                     && anticipatorMissesSum[closureAnticipator] <
                     config.MinIconsForWin[0] - 4))
                  | hasAnticipation)
              {
                spinPlan.Add(ReelsEngine.BaseGame.ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                spinPlan.Add(ReelsEngine.BaseGame.ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
                var closureAnticipatorNum = anticipatorNum;
                // Fixed at build time: when the count is below MinIconsForWin[0], the activators
                // on all of this anticipator's reels are stopped; otherwise only their sounds are
                // stopped.
                var isLose = anticipatorMissesSum[anticipatorNum] <
                     config.MinIconsForWin[0];
                spinPlan.Add(new FuncIntervalAction(() =>
                {
                  for (var i = 0;
               i < config.AnticipationReels[closureAnticipator].Length;
               ++i)
                  {
                    if (isLose)
                      anticipatorActivators[closureAnticipatorNum].Stop(
                     config.AnticipationReels[closureAnticipator][i],
                     closureAnticipator, -1,
                     closureAnticipator);
                    sounds.GetAnticipatorSound(config.AnticipationReels[closureAnticipator][i], closureAnticipator)?.Stop();
                  }
                }, true));
              }
            }
          }
        }
        // After all reels stop, every anticipator sound and the acceleration sound are stopped
        // whatever the outcome, and then the stop-sound handler is detached.
        spinPlan.Add(ReelsEngine.BaseGame.ActionPlans.Spin.WaitForSlotStop(engine));
        spinPlan.Add(new FuncIntervalAction(() =>
        {
          for (var i = 0; i < config.AnticipationIcons.Length; ++i)
            for (var j = 0; j < config.AnticipationReels[i].Length; ++j)
              sounds.GetAnticipatorSound(config.AnticipationReels[i][j], i)?.Stop();
        }, true));
        spinPlan.Add(ReelsEngine.BaseGame.ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));

        spinPlan.Add(new FuncIntervalAction(() =>
        {
          engine.ReelDirectionChange -= playstop;
        }, true));

        return new SequenceInterval(spinPlan);
      }
    }
  }
}
