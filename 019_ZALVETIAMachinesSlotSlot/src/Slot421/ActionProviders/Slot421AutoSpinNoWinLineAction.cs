/*
 * Builds the action shown after an auto, free or bonus spin. With no winning lines it only waits.
 * Otherwise it plays the win sound around a blink step. That blink step runs the base line blink
 * in parallel with one start–wait–stop animation per winning icon. GetAnimationData collects the
 * icons once each from the non-scatter win lines. GetIconInfo maps each flat icon index to a reel
 * and row, and GetDrawId reads the symbol id from ViewReels. The per-icon actions look up the
 * stopped entity on the engine when they run.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.NoWinLines;
using ColoringLine = ReelsEngine.Lines.ColoringLine;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Slot.Slot384.Animations;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.ActionProviders
{
    internal class Slot421AutoSpinNoWinLineAction : Slot384AutoSpinNoWinLineAction
    {
        /// <summary>
        /// Length of the EmptyIntervalAction placed between starting and stopping each icon's
        /// "repeated" animation.
        /// </summary>
        private const int AnimationDuration = 3000;
        
        /// <summary>
        /// Icons whose drawable index equals this id get no per-icon animation. With the default of
        /// -1, an icon is skipped only if its id is -1.
        /// </summary>
        private readonly int _freeSpinIconId;

        public Slot421AutoSpinNoWinLineAction(IReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines, ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, SoundPlayerNode winSound, SoundPlayerNode fsSound, int freeSpinIconId = -1) 
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, winSound, fsSound)
        {
            _freeSpinIconId = freeSpinIconId;
        }

        protected override AbstractIntervalAction Build()
        {
            // No win lines: the wait is the smaller of the two configured delays, for example
            // NoWinDelay 0.5 and AutoSpinsSmallDelay 1.0 give 0.5.
            if (WinLines.Length == 0)
            {
                float delay;
                
                if (Config.NoWinDelay < Config.AutoSpinsSmallDelay)
                    delay = Config.NoWinDelay;
                else
                    delay = Config.AutoSpinsSmallDelay;
                
                return new DelayAction(delay);
            }
            
            // Sound is started first and stopped last, so it spans the whole blink step.
            return new SequenceInterval(new PlaySoundAction(WinSound), AllLineBlinkAction(true), new StopSoundAction(WinSound));
        }

        /// <summary>
        /// Every per-icon sequence and the base blink go into one ParallelInterval. The whole step
        /// therefore lasts as long as its longest member.
        /// </summary>
        protected override AbstractIntervalAction AllLineBlinkAction(bool isRepeating)
        {
            var actions = new List<AbstractIntervalAction>();
            
            var iconInfo = GetAnimationData();
            
            for (int i = 0; i < iconInfo.IconsBatch.Count; i++)
            {
                var icon = iconInfo.IconsBatch[i];
                // GetIconInfo always sets IsAnimated to true, so this check only matters if a
                // subclass returns other icon data.
                if (!icon.IsAnimated)
                    continue;
                
                // Skips the configured free-spin symbol, so it gets no per-icon animation while
                // the base blink still runs.
                if (icon.DrawableIndex == _freeSpinIconId)
                    continue;
                
                var action = new SequenceInterval(StartAnimationOnIcon(icon.Reel, icon.Line), 
                    new EmptyIntervalAction(AnimationDuration),
                    StopAnimationOnIcon(icon.Reel, icon.Line));
                
                actions.Add(action);
            }
            
            // The base blink is added last but starts together with the icon animations, because
            // the container is parallel.
            actions.Add(base.AllLineBlinkAction(isRepeating));
            
            return new ParallelInterval(actions);
        }

        /// <summary>
        /// Returns an empty list, so no coloring lines are supplied.
        /// </summary>
        protected override IEnumerable<ColoringLine> GetColoringLines()
        {
            return new List<ColoringLine>();
        }

        /// <summary>
        /// Scatter lines are left out. An icon on several winning lines is added only once: the
        /// bool array marks each flat index already taken.
        /// </summary>
        protected virtual AnimationLinesDataItem GetAnimationData()
        {
            var result = new AnimationLinesDataItem();
            
            
            var reelsCount = Engine.ReelConfig.ReelCount;
            var lineCount = Engine.ReelConfig.LineCount;
            
            // One slot per cell, reels × rows. An icon index outside this range throws
            // IndexOutOfRangeException.
            bool[] animated = new bool[reelsCount * lineCount];
            foreach (var line in WinLines)
            {
                if (line.IsScatter)
                    continue;
                
                foreach (var icon in line.IconsIndexes)
                {
                    if (animated[icon])
                        continue;
                    
                    result.IconsBatch.Add(GetIconInfo(icon));
                    animated[icon] = true;
                }
            }
            
            return result;
        }

        protected virtual IconIndex GetIconInfo(int icon)
        {
            var reelCount = Engine.ReelConfig.ReelCount;
            // Flat indexes run across the reels first. With 5 reels, icon 7 gives reel 7 % 5 = 2
            // and row 7 / 5 = 1.
            var reelIndex = icon % reelCount;
            var lineIndex = icon / reelCount;

            var drawId = GetDrawId(reelIndex, lineIndex);
            return new IconIndex(reelIndex, lineIndex, drawId, true);
        }

        protected virtual int GetDrawId(int reelIndex, int lineIndex)
        {
            // ViewReels is indexed by reel first, then row.
            return ViewReels[reelIndex][lineIndex];
        }
        
        protected virtual AbstractIntervalAction StartAnimationOnIcon(int reelIndex, int lineIndex)
        {
            return new FuncIntervalAction(() =>
                {
                    // The entity is fetched when the action runs, not when it is built. A missing
                    // entity makes the step do nothing.
                    var icon = Engine.GetStopedEntity(reelIndex, lineIndex);
                    if (icon == null)
                        return;
                    
                    Engine.StartAnimation(icon, "repeated");
                },
                true);
        }
        
        protected virtual AbstractIntervalAction StopAnimationOnIcon(int reelIndex, int lineIndex)
        {
            return new FuncIntervalAction(() =>
                {
                    var icon = Engine.GetStopedEntity(reelIndex, lineIndex);
                    if (icon == null)
                        return;
                    
                    Engine.StopAnimation(icon, "repeated");
                },
                true);
        }
    }
}
