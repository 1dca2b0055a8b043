/*
 * Builds the win line presentation. First all winning lines blink together with the win sound.
 * Then, line by line, that line's icons loop their "repeated" animation while a flame effect
 * travels across the reels and a splash plays on each winning icon. Entry 0 of the animation data
 * holds the line batch, and each later entry i holds the icons of one line, paired with line i-1
 * of that batch. SplashLine takes every flame position from the lines map. The flame moves in the
 * direction given by the first two icons of the line.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Graphics.Primitives;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using Line = ReelsEngine.BaseGame.ActionPlans.Line;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils.AnimatePropertyActions;

namespace ZALVETIA.Machines.Slot.Slot.Slot104
{
    class DiamondSantaSplashLineAnimation
    {
        private readonly SceneObject _flame;
        private readonly SceneObject _splash;
        private readonly IReelsConfig _config;
        private readonly DiamondSantaLinesMap _linesMap;
        private readonly List<int> _wildIcons;

        public DiamondSantaSplashLineAnimation(SceneObject scene, ReelEngine engine, List<int> wildIcons,
            DiamondSantaLinesMap linesMap)
        {
            _flame = scene.FindById<SceneObject>("lines_flame");
            _splash = scene.FindById<SceneObject>("splash");
            _config = engine.ReelConfig;
            _linesMap = linesMap;
            _wildIcons = wildIcons;
        }

        public AbstractIntervalAction StartLineAnimation(ReelEngine engine, IReelsLinesObject renderer,
            AnimationLinesData animationData, string animation, float blinkDuration, int blinkIterations,
            List<List<int>> viewReels, IReelSoundModel sounds)
        {
            // With no data, or no lines in the first entry, the method returns a zero-length
            // action, so callers can always put the result into a sequence.
            if (animationData == null || animationData.Count == 0 || animationData[0].LinesBatch.Count == 0)
            {
                return new EmptyIntervalAction(0);
            }

            var winSound = sounds.GetWinSound();

            // The blink runs between adding the lines and clearing them, and the win sound spans
            // all three steps.
            var blink = Line.Blink(renderer, blinkDuration, blinkIterations);
            var animations = new List<AbstractIntervalAction>()
            {
                new FuncIntervalAction(() => { winSound?.Play(); }, true),
                Line.AddLinesToDraw(renderer, animationData[0].LinesBatch),
                blink,
                Line.ClearLines(renderer),
                new FuncIntervalAction(() =>
                {
                    winSound?.Stop();
                    winSound = null;
                }, true)
            };

            for (var i = 1; i < animationData.Count; i++)
            {
                // The last icon in the batch with a positive-length animation, skipping wild
                // drawables, sets both the duration and the sound drawable. It is the last one,
                // not the longest: durations 800 then 1200 give 1200, but 1200 then 800 give 800.
                var duration = 0f;
                var drawable = 0;
                foreach (var idxData in animationData[i].IconsBatch)
                {
                    AbstractIntervalAction action;
                    var icon = engine.IconModel.Icon(idxData.DrawableIndex, true, idxData.Reel);

                    if (icon == null) continue;
                    if (icon.GetActions().TryGetValue(animation, out action) &&
                        action.DurationInMilliseconds > 0)
                    {
                        if (_wildIcons.Contains(idxData.DrawableIndex)) continue;

                        duration = action.DurationInMilliseconds;
                        drawable = idxData.DrawableIndex;
                    }
                }

                // If no non-wild icon had a usable animation, the duration falls back to
                // blinkDuration. The drawable then stays 0, so the sound is looked up for drawable
                // 0.
                if (duration < 1)
                {
                    duration = blinkDuration;
                }

                var sound = engine.IconModel.GetIconSound(drawable);

                // The lambdas below run after the loop ends, when i equals Count. They therefore
                // capture this per-iteration local instead of indexing with i.
                var icons = animationData[i].IconsBatch;

                animations.Add(new FuncIntervalAction(() =>
                {
                    StartAnimationOnIcon(engine, icons, sound, "repeated");
                }, true));
                // The looping icon animation and the flame sweep run together. The icon time is
                // rounded to whole milliseconds, and the splash uses its default 1000 ms.
                animations.Add(new ParallelInterval(
                    new EmptyIntervalAction((int) Math.Round(duration)),
                    SplashLine(animationData[i], animationData[0].LinesBatch[i - 1].Line)));

                animations.Add(new FuncIntervalAction(() =>
                {
                    StopAnimationOnIcon(engine, icons, sound, "repeated");
                    sound = null;
                }, true));
            }

            return new SequenceInterval(animations);
        }

        /// <summary>
        /// Positions with no stopped entity are skipped. The sound plays once after all icons have
        /// started, not once per icon.
        /// </summary>
        private static void StartAnimationOnIcon(ReelsEngine.ReelEngine engine, List<IconIndex> icons,
            ISoundPlayerWrapper sound, string animation)
        {
            foreach (var idxData in icons)
            {
                var entity = engine.GetStopedEntity(idxData.Reel, idxData.Line);
                if (entity == null) continue;

                engine.StartAnimation(entity, animation);
            }

            if (sound != null)
            {
                sound.Play();
            }
        }

        private static void StopAnimationOnIcon(ReelsEngine.ReelEngine engine, List<IconIndex> icons,
            ISoundPlayerWrapper sound, string animation)
        {
            foreach (var idxData in icons)
            {
                var entity = engine.GetStopedEntity(idxData.Reel, idxData.Line);
                if (entity == null) continue;

                engine.StopAnimation(entity, animation);
            }

            sound?.Stop();
        }

        private AbstractIntervalAction SplashLine(AnimationLinesDataItem data, Polyline line, float duration = 1000)
        {
            var actions = new List<AbstractIntervalAction>();
            // The sweep is split into ReelCount + 1 slices. With 5 reels and 1000 ms a slice is
            // about 166.67 ms. The first move, the exit move and the closing wait each take half a
            // slice (83 ms), and the inner moves take a full slice (167 ms), about 917 ms in all.
            var fastSplitDuration = duration / (_config.ReelCount + 1);
            // Direction is left to right when the second icon's reel is greater than the first's.
            // IconsBatch must therefore hold at least two icons.
            var isLeftToRight = data.IconsBatch[1].Reel - data.IconsBatch[0].Reel > 0;

            actions.Add(new FuncIntervalAction(() =>
            {
                _flame.TransformModel.Position = _linesMap.GetStartPosition(line, isLeftToRight);
                _flame.PostStateMachineEvent("anim");
            }, true));

            for (var i = 0; i < _config.ReelCount; i++)
            {
                // Past the winning icons, idxData is null and the flame follows the line's own
                // position on reelNumber. That reel number counts from the right when the
                // direction is reversed.
                var idxData = i < data.IconsBatch.Count ? data.IconsBatch[i] : null;
                var reelNumber = isLeftToRight ? i : _config.ReelCount - i - 1;
                var position = idxData != null
                    ? _linesMap.GetPosition(data.LinesBatch[i])
                    : _linesMap.GetPosition(reelNumber, line);

                actions.Add(
                    new MoveToPositionAction(_flame, position, 0)
                    {
                        DurationInMilliseconds =
                            (int) Math.Round(i == 0 ? fastSplitDuration / 2 : fastSplitDuration)
                    }
                        .WithInterpolateFunction(Vector2D.LinearInterpolation));

                // The splash jumps to each winning icon and is restarted by posting "default" and
                // then "play".
                if (idxData != null)
                {
                    actions.Add(new FuncIntervalAction(() =>
                    {
                        _splash.TransformModel.Position = position;
                        _splash.PostStateMachineEvent("default");
                        _splash.PostStateMachineEvent("play");
                    }, true));
                }
            }

            // The exit move takes the flame from the last reel to the line's end point in half a
            // slice.
            actions.Add(new MoveToPositionAction(_flame,
                    _linesMap.GetEndPosition(line, isLeftToRight), 0)
                {
                    DurationInMilliseconds = (int) Math.Round(fastSplitDuration / 2)
                }
                .WithInterpolateFunction(Vector2D.LinearInterpolation));

            actions.Add(new FuncIntervalAction(() => { _flame.PostStateMachineEvent("default"); }, true));

            // A half-slice wait lets the last splash play before it is reset to "default".
            actions.Add(new EmptyIntervalAction((int) Math.Round(fastSplitDuration / 2)));

            actions.Add(new FuncIntervalAction(() => { _splash.PostStateMachineEvent("default"); }, true));
            return new SequenceInterval(actions);
        }
    }
}
