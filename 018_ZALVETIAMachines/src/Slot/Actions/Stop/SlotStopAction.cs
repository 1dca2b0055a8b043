using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Slot.Actions.Sounds;

namespace ZALVETIA.Machines.Slot.Actions.Stop
{
    /// <summary>
    /// An engine's reels stop on the response's icons one after another, each reel's stop sound playing as it lands.
    /// Each anticipated icon is counted on the reels it is anticipated on: a reel anticipates (waits the anticipation's
    /// longer delay, shows it and speeds up) while the reels before it hold one icon less than a win and a win can
    /// still be reached; once it cannot, that icon's anticipation ends. When the slot has stopped, the acceleration
    /// sound stops and the spin's sound fades out.
    /// </summary>
    public class SlotStopAction : BaseAction
    {
        private readonly HashSet<int> _anticipatedReels = new HashSet<int>();

        public SlotStopAction(ReelEngine engine, List<List<int>> viewReels, ISpinConfig spinConfig, IAnticipationConfig anticipationConfig,
            IReelSoundModel sounds, IReelAnimationActivator anticipatorActivator)
        {
            Engine = engine;
            ViewReels = viewReels;
            SpinConfig = spinConfig;
            AnticipationConfig = anticipationConfig;
            Sounds = sounds;
            AnticipatorActivator = anticipatorActivator;
        }

        protected ReelEngine Engine { get; }

        protected List<List<int>> ViewReels { get; }

        protected ISpinConfig SpinConfig { get; }

        protected IAnticipationConfig AnticipationConfig { get; }

        protected IReelSoundModel Sounds { get; }

        protected IReelAnimationActivator AnticipatorActivator { get; }

        /// <summary>Per anticipated icon: its anticipation has ended (no win can be reached any more).</summary>
        protected bool[] IsLocked;

        /// <summary>Per anticipated icon: how many of the reels it is anticipated on have been passed.</summary>
        protected int[] AllAttempts;

        /// <summary>Whether an anticipated reel waits the anticipation's longer delay.</summary>
        protected virtual bool UseAnticipationDelay => true;

        protected override AbstractIntervalAction Build()
        {
            ResetAnticipation();
            var stops = new List<AbstractIntervalAction> { new ReelStopSoundAction(Engine, Sounds.GetStopReelSound()) };
            for (var reel = 0; reel < Engine.ReelConfig.ReelCount; reel++)
            {
                var param = CollectParams(reel);
                stops.Add(CreateReelStopAction(reel, param));
                stops.Add(param.DisableAnticipatorAction);
            }
            stops.AddRange(CreateSlotStoppedActions());
            return new SeriesAction(stops);
        }

        protected void ResetAnticipation()
        {
            IsLocked = new bool[AnticipationConfig.AnticipationIcons.Length];
            AllAttempts = new int[AnticipationConfig.AnticipationIcons.Length];
        }

        /// <summary>After the last reel: the slot stops, the acceleration sound stops and the spin's sound fades.</summary>
        protected IEnumerable<AbstractIntervalAction> CreateSlotStoppedActions()
        {
            yield return new WaitForSlotStop(Engine);
            yield return new StopSoundAction(Sounds.GetReelAccelerationSound());
            yield return new FadeStopSoundAction(Sounds.GetStartSpinSound());
        }

        /// <summary>The reel's stop from the icons before it (call in reel order: it counts the attempts).</summary>
        protected virtual ReelStopParams CollectParams(int reel)
        {
            var successAttempts = CalculateSuccessAttempts(reel);
            var accelerate = false;
            var showAnticipator = false;
            var disableActions = new List<AbstractIntervalAction>();
            for (var index = 0; index < AnticipationConfig.AnticipationIcons.Length; index++)
            {
                var isLose = CollectAnticipationParams(reel, index, successAttempts, ref accelerate, ref showAnticipator);
                CheckToAddStopAnticipatiors(index, isLose, successAttempts, disableActions);
            }
            if (showAnticipator)
                _anticipatedReels.Add(reel);
            else
                _anticipatedReels.Remove(reel);
            return new ReelStopParams
            {
                Delay = GetDelay(reel),
                ShowAnticipator = showAnticipator,
                AddAccelerationFromNextReel = accelerate,
                DisableAnticipatorAction = disableActions.Count > 0 ? new SeriesAction(disableActions) : new EmptyIntervalAction(0)
            };
        }

        /// <summary>Counts the reel for the index's icon; returns whether its anticipation can no longer win.</summary>
        protected virtual bool CollectAnticipationParams(int reel, int index, int[] successAttempts, ref bool accelerate, ref bool showAnticipator)
        {
            var hasReel = AnticipationConfig.AnticipationReels[index].Contains(reel);
            if (hasReel)
                AllAttempts[index]++;
            var hasIcon = HasIcon(reel, index);
            var minIconsForWin = GetMinIconsForWin(index);
            var lose = IsLocked[index] || IsLose(hasReel, hasIcon, index, minIconsForWin, successAttempts);
            var anticipated = !lose && hasReel && successAttempts[index] >= minIconsForWin - 1;
            accelerate |= anticipated;
            showAnticipator |= anticipated;
            return lose;
        }

        /// <summary>Lost when the reels still to come, with this one's icon, cannot bring the icons found to a win.</summary>
        protected virtual bool IsLose(bool hasReel, bool hasIcon, int index, int minIconForWin, int[] successAttempts)
        {
            return hasReel && AnticipationConfig.AnticipationReels[index].Length - AllAttempts[index] + successAttempts[index]
                + (hasIcon ? 1 : 0) < minIconForWin;
        }

        /// <summary>On the icon's first loss, the actions that end its anticipation join the reel's disable action.</summary>
        protected virtual void CheckToAddStopAnticipatiors(int index, bool isLocked, int[] successAttempts, List<AbstractIntervalAction> disableActions)
        {
            if (!IsLocked[index] && isLocked)
            {
                IsLocked[index] = true;
                disableActions.AddRange(StopAnticipatorForIndex(index, successAttempts[index]));
            }
        }

        /// <summary>The icon's anticipation ends on its reels, with its sounds (nothing when none of its icons was found).</summary>
        protected IEnumerable<AbstractIntervalAction> StopAnticipatorForIndex(int index, int successAttempts)
        {
            if (successAttempts == 0)
                yield break;
            yield return new StopSoundAction(Sounds.GetReelAccelerationSound());
            yield return new FuncIntervalAction(() =>
            {
                foreach (var reel in AnticipationConfig.AnticipationReels[index])
                {
                    AnticipatorActivator?.Stop(reel, index, AnticipationConfig.AnticipationIcons[index], index);
                    Sounds.GetAnticipatorSound(reel, index)?.Stop();
                }
            }, true);
        }

        /// <summary>Per anticipated icon, how many of its icons the reels before this one hold.</summary>
        protected virtual int[] CalculateSuccessAttempts(int reel)
        {
            var successAttempts = new int[AnticipationConfig.AnticipationIcons.Length];
            for (var previous = 0; previous < reel; previous++)
            {
                for (var index = 0; index < successAttempts.Length; index++)
                {
                    if (AnticipationConfig.AnticipationReels[index].Contains(previous) && HasIcon(previous, index))
                        IncrementSuccessAttempts(successAttempts, index, previous);
                }
            }
            return successAttempts;
        }

        protected virtual void IncrementSuccessAttempts(int[] successAttempts, int iconIndex, int reelIndex)
        {
            successAttempts[iconIndex]++;
        }

        protected bool HasIcon(int reel, int index)
        {
            var additional = AnticipationConfig.AdditionalAnticipationIcons;
            return ContainsOnReel(ViewReels[reel], AnticipationConfig.AnticipationIcons[index])
                || additional != null && additional.Length > index && ViewReels[reel].Any(icon => additional[index].Contains(icon));
        }

        protected virtual bool ContainsOnReel(List<int> reel, int icon)
        {
            return reel.Contains(icon);
        }

        protected int GetMinIconsForWin(int index)
        {
            var minIconsForWin = AnticipationConfig.MinIconsForWin;
            return minIconsForWin[Math.Min(index, minIconsForWin.Length - 1)];
        }

        /// <summary>The wait before the reel stops: the anticipation's longer one on an anticipated reel.</summary>
        protected virtual int GetDelay(int reel)
        {
            return UseAnticipationDelay && _anticipatedReels.Contains(reel)
                ? AnticipationConfig.ContinueDurationAnticipating
                : SpinConfig.SpinStopDelay;
        }

        protected virtual AbstractIntervalAction CreateReelStopAction(int reel, ReelStopParams parameters)
        {
            return new SingleReelStopAction(Engine, reel, ViewReels[reel], parameters.Delay, parameters.ShowAnticipator, AnticipationConfig,
                parameters.AddAccelerationFromNextReel, Sounds, AnticipatorActivator);
        }
    }
}
