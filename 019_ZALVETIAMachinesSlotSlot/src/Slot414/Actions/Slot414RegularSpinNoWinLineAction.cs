/*
 * Specialises the Slot377 no-win line action for Slot414 by changing how all win lines animate
 * together and which classes blink a single line. GetAnimationData gathers each distinct cell
 * across all win lines into one batch. AllLineBlinkAction turns the animated cells into parallel
 * start, wait and stop sequences. Single-line blinks go to the Slot414 sound and no-sound blink
 * actions, each given the animation item the base builds for that line.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Slot.Slot377.Animations;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Actions
{
    internal class Slot414RegularSpinNoWinLineAction : Slot377RegularSpinNoWinLineAction
    {
        public Slot414RegularSpinNoWinLineAction(
            IReelEngine engine,
            List<List<int>> viewReels,
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            string animation,
            List<int> wildIndexes,
            List<int> bonusIndexes,
            List<int> scatterIndexes,
            SoundPlayerNode sound,
            IList<int> excludeIndexes = null)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, animation, wildIndexes,
                bonusIndexes, scatterIndexes, sound, excludeIndexes)
        {
        }

        /// <summary>
        /// Each animated cell runs its own sequence: start, wait for the length of its icon's
        /// animation under the empty name, then stop. The sequences run in parallel, so the whole
        /// action lasts as long as the longest icon animation. An icon with no such animation waits
        /// 0.
        /// </summary>
        protected override AbstractIntervalAction AllLineBlinkAction(bool isRepeating = true)
        {
            var actions = new List<AbstractIntervalAction>();
            var animationData = GetAnimationData();
            for (var i = 0; i < animationData.IconsBatch.Count; i++)
            {
                var icon = animationData.IconsBatch[i];
                if (icon.IsAnimated)
                {
                    var duration = Engine.IconModel.Icon(icon.DrawableIndex, true).GetAnimation(string.Empty)?.DurationInMilliseconds ?? 0;
                    var singleIconAction = new SequenceInterval(
                        StartAnimationOnIcon(icon.Reel, icon.Line),
                        new EmptyIntervalAction(duration),
                        StopAnimationOnIcon(icon.Reel, icon.Line));

                    actions.Add(singleIconAction);
                }
            }

            return new ParallelInterval(actions);
        }

        protected override AbstractIntervalAction GetSingleLineWithoutSoundAction(Line line)
        {
            return new Slot414SingleLineNoSoundBlinkAction(
                Engine, WinLines, LineModel, LineRenderer, Config, Animation, GetAnimationItem(line));
        }

        protected override AbstractIntervalAction GetSingleLineWithSoundAction(Line line)
        {
            // The wild icon indexes from the base are passed on. The remaining arguments are named
            // because the constructor's optional parameters come in a different order.
            return new Slot414SingleLineSoundBlinkAction(
                Engine, WinLines, GetAnimationItem(line), _wildIndexes,
                lineModel: LineModel, lineRenderer: LineRenderer, config: Config, animation: Animation);
        }

        private AnimationLinesDataItem GetAnimationData()
        {
            var animationData = new AnimationLinesDataItem();
            var reelCount = Engine.ReelConfig.ReelCount;
            var lineCount = Engine.ReelConfig.LineCount;

            // There is one flag per cell, sized reel count times line count, so cell indexes from
            // the win lines must fall below that size. A cell shared by several lines is added
            // once: if two lines both pass through cell 7, the second visit finds the flag set and
            // skips it.
            var animationIcons = new bool[reelCount * lineCount];
            foreach (var line in WinLines)
            {
                foreach (var icon in line.IconsIndexes)
                {
                    if (animationIcons[icon]) continue;

                    animationData.IconsBatch.Add(GetIconInfo(icon));

                    animationIcons[icon] = true;
                }
            }

            return animationData;
        }
    }
}
