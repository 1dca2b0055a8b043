/*
 * Builds the autospin win presentation for Slot450. With no win lines it only waits. Otherwise it
 * plays a win sound, runs the per-icon animations and the inherited all-line blink side by side,
 * then stops the sound. GetAnimationData collects each winning icon once and skips scatter lines.
 * It also adds the top cell of a reel showing the tall icon when a lower cell of that reel is
 * already winning, and any collected tall icon switches the sound to the bear win sound.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Slot.Slot384.Animations;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.WinLines
{
    internal class Slot450AutoSpinNoWinLineAction : Slot384AutoSpinNoWinLineAction
    {
        /// <summary>
        /// These hide the base class constants of the same name, so code in this class uses 3000
        /// and 100 while inherited code keeps the base values.
        /// </summary>
        private new const int AnimationDuration = 3000;
        private new const int Delay = 100;
        
        private readonly SoundPlayerNode _bearWinSound;
        private readonly int _tallIconId;
        
        public Slot450AutoSpinNoWinLineAction(IReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines, ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, SoundPlayerNode winSound, SoundPlayerNode fsSound, SoundPlayerNode bearWinSound, int freeSpinIconId = -1, int tallIconId = -1) : base(engine, viewReels, winLines, lineModel, lineRenderer, config, winSound, fsSound, freeSpinIconId)
        {
            _bearWinSound = bearWinSound;
            _tallIconId = tallIconId;
        }

        protected override AbstractIntervalAction Build()
        {
            if (WinLines.Length == 0)
            {
                return new DelayAction(Delay);
            }

            return AllLineBlinkAction(true);
        }

        protected override AbstractIntervalAction AllLineBlinkAction(bool isRepeating)
        {
            var iconAnimationActions = new List<AbstractIntervalAction>();
            var animationData = GetAnimationData();
            
            for (var i = 0; i < animationData.IconsBatch.Count; i++)
            {
                var iconInfo = animationData.IconsBatch[i];

                if (iconInfo.IsAnimated)
                {
                    // Each animated icon starts, stays on for AnimationDuration, then stops; icons
                    // whose IsAnimated is false get no action here.
                    var iconBlink = new SequenceInterval(StartAnimationOnIcon(iconInfo.Reel, iconInfo.Line),
                        new EmptyIntervalAction(AnimationDuration),
                        StopAnimationOnIcon(iconInfo.Reel, iconInfo.Line));
                    
                    iconAnimationActions.Add(iconBlink);
                }
            }

            // The test covers every collected icon, animated or not.
            var sound = animationData.IconsBatch.Any(i => i.DrawableIndex == _tallIconId) ? _bearWinSound : WinSound;
            var playSoundAction = (AbstractIntervalAction) new PlaySoundAction(sound);
            var stopSoundAction = (AbstractIntervalAction) new StopSoundAction(sound);

            // A lone scatter line plays silently. GetAnimationData skips scatter lines, so in that
            // case only the base blink runs.
            if (WinLines.Length == 1 && WinLines[0].IsScatter)
            {
                playSoundAction = new EmptyIntervalAction(0);
                stopSoundAction = new EmptyIntervalAction(0);
            }

            iconAnimationActions.Add(base.AllLineBlinkAction(isRepeating));
            
            return new SequenceInterval(
                playSoundAction,
                new ParallelInterval(iconAnimationActions),
                stopSoundAction);
        }

        protected override AnimationLinesDataItem GetAnimationData()
        {
            var winLinesPositions = new AnimationLinesDataItem();
            // Cells are indexed row by row as row * ReelCount + reel. For example, 5 reels by 3
            // rows gives 15 slots, and reel 2, row 1 is index 7.
            var totalIcons = Engine.ReelConfig.ReelCount * Engine.ReelConfig.LineCount;
            var alreadyAdded = new bool[totalIcons];

            foreach (var line in WinLines)
            {
                if (line.IsScatter)
                {
                    continue;
                }

                foreach (var iconIndex in line.IconsIndexes)
                {
                    if (alreadyAdded[iconIndex])
                    {
                        continue;
                    }
                    
                    winLinesPositions.IconsBatch.Add(GetIconInfo(iconIndex));
                    alreadyAdded[iconIndex] = true;
                }
            }

            // Only the top cell of each reel, ViewReels[reelIdx][0], is tested for the tall icon;
            // its index equals reelIdx because the row is 0.
            for (var reelIdx = 0; reelIdx < ViewReels.Count; reelIdx++)
            {
                if (ViewReels[reelIdx][0] != _tallIconId)
                {
                    continue;
                }

                var lineCount = Engine.ReelConfig.ReelCount;
                var iconIndex = 0 * lineCount + reelIdx;
                
                var hasWinLines = CheckWinlines(reelIdx, alreadyAdded);
                
                // A top cell already taken from a win line is not added twice. A top cell with no
                // winning cell below it in the same reel is left out.
                if (alreadyAdded[iconIndex])
                {
                    continue;
                }

                if (!hasWinLines)
                {
                    continue;
                } 
                    
                winLinesPositions.IconsBatch.Add(GetIconInfo(iconIndex));
                alreadyAdded[iconIndex] = true;
            }

            return winLinesPositions;
        }

        /// <summary>
        /// Scans rows 1 to LineCount - 1 of the reel and returns true at the first cell already
        /// marked. With 5 reels and 3 rows, reel 2 checks indices 7 and 12.
        /// </summary>
        private bool CheckWinlines(int reelIndex, bool[] alreadyAdded)
        {
            for (int i = 1; i < Engine.ReelConfig.LineCount; i++)
            {
                var iconIndex = Engine.ReelConfig.ReelCount * i + reelIndex;
                
                if (alreadyAdded[iconIndex])
                {
                    return true;
                }
            }

            return false;
        }
    }
}
