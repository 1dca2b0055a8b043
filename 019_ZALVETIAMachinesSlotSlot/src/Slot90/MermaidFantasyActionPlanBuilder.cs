/*
 * Builds this machine's reel action plans on top of the long-icon plan builder: the anticipated
 * spin stop, the scatter and line win animation and the per-line blink sequence. The constructor
 * reads the draw orders of three scene nodes once. The scatter animation then lifts the animation
 * holder to the icons holder's draw order and restores it when the sequence ends. Line animations
 * receive GetCorrectLongIconLine as a callback, which works out which row a long icon is anchored
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.LongIcons;
using JetBrains.Annotations;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using Index = Evtero.Entities.Index;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot90
{
    internal class MermaidFantasyActionPlanBuilder : LongIconsActionPlanBuilder
    {
        /// <summary>
        /// Both orders are captured once in the constructor and never re-read, so later changes to
        /// the scene nodes' draw orders are not picked up.
        /// </summary>
        private readonly int _normalAnimDrawOrder;
        private readonly int _scatterAnimDrawOrder;
        private readonly ControlNode _animHolder;

        /// <summary>
        /// Component index used to read the drawable value of a stopped reel entity in
        /// GetCorrectLongIconLine.
        /// </summary>
        private readonly Index _drawableIndex;

        public MermaidFantasyActionPlanBuilder(ReelsEngine.ReelEngine engine, [NotNull] ILineModel lineModel,
            [NotNull] IReelsLinesObject lineRenderer, string animationName,
            IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator, List<IconDescr> wildIcons,
            IWildEnumerator wildEnumerator, List<IconDescr> longsIcons, GameComponent slotScene) : base(engine,
            lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator,
            featureActivator, wildIcons, wildEnumerator, longsIcons)
        {
            // The three holders are looked up by name in the slot scene; the constructor uses all
            // three immediately, so each must exist in the scene.
            _animHolder = slotScene.BfSearch<ControlNode>("anim_icons_holder");
            var iconsHolder = slotScene.BfSearch<ControlNode>("icons_holder");
            var linestHolder = slotScene.BfSearch<ControlNode>("lines_holder");

            _normalAnimDrawOrder = _animHolder.DrawOrder;
            _scatterAnimDrawOrder = iconsHolder.DrawOrder;

            // The lines holder is placed one draw order below the animation holder's original
            // order, so the two keep a fixed relative order.
            linestHolder.DrawOrder = _normalAnimDrawOrder - 1;

            _drawableIndex = engine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.DrawableIndex);
        }

        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels,
            IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            // The anticipated stop runs to completion first, and only then is the start-spin sound
            // faded out.
            return new SequenceInterval(MermaidFantasyAnticipatorAnimation.AnticipationSpinStop(engine, viewReels,
                config, spinConfig, anticipatorActivator, sounds),
                ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound()));
        }

        public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines,
            List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig,
            IReelSoundModel sounds)
        {
            // Two batches are built: the first holds all paying lines, the second holds the
            // scatter icons marked as wild-style icons.
            var animationData = new AnimationLinesData();
            var linesData = new AnimationLinesDataItem();
            foreach (var line in winLines)
            {
                // Line index 0 is treated as the scatter win, and other indexes are one-based,
                // hence GetLine(LineIndex - 1).
                if (line.LineIndex == 0)
                {
                    continue;
                }

                linesData.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
            }

            animationData.Add(linesData);
            // Only the first scatter entry is used; if there is none, the second batch stays empty
            // but is still added.
            var scatterLineIndexes = winLines.Where(t => t.LineIndex == 0).Select(t => t.IconsIndexes).FirstOrDefault();
            var wildsData = new AnimationLinesDataItem();

            if (scatterLineIndexes != null)
            {
                foreach (var i in scatterLineIndexes)
                {
                    // Icon indexes are flat and row-major over the reels, for example with 5 reels
                    // index 7 gives reel 2 and row 1.
                    var reel = i % reelCount;
                    var j = i / reelCount;


                    var iconIndex = viewReels[reel][j];


                    // On row 0 or row 4, when the icon below in the view is not icon 1, the row is
                    // moved up by one before the IconIndex is built.
                    if (j == 4 || j == 0)
                    {
                        if (viewReels[reel][j + 1] != 1)
                        {
                            j--;
                        }
                    }

                    wildsData.IconsBatch.Add(new IconIndex(reel, j, iconIndex, true));
                }
            }

            animationData.Add(wildsData);
            var allActions = new SequenceInterval(MakeCustomSequenceActions(viewReels,
                new List<AbstractIntervalAction>(), new List<AbstractIntervalAction>(), animationData, config, sounds,
                config.BlinkIterations));

            // Both draw-order changes are instant actions, so the holder sits at the icons
            // holder's order for exactly the span of allActions.
            var upOrder = new FuncIntervalAction(() => { _animHolder.DrawOrder = _scatterAnimDrawOrder; }, true);
            var setDefaultOrder = new FuncIntervalAction(() => { _animHolder.DrawOrder = _normalAnimDrawOrder; }, true);


            return new SequenceInterval(upOrder, allActions, setDefaultOrder);

        }

        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels,
            List<AbstractIntervalAction> startWilds,
            List<AbstractIntervalAction> stopWilds,
            AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            var seqActions = new List<AbstractIntervalAction>();
            seqActions.Add(new ParallelInterval(startWilds));
            // Wild start actions, then the repeated line blink paired in parallel with the line
            // sounds, then wild stop actions, each phase waiting for the previous one.
            seqActions.Add(new ParallelInterval(new RepeatInterval(LongIconsLineAnimations.StartLineAnimations(engine,
                    lineRenderer, data,
                    animationName, config.BlinkDuration, blinkIterations, WildIcons, viewReels, wildActivator,
                    _longsIconsIndexes,
                    _longsIcons,
                    GetCorrectLongIconLine), 0),
                ActionPlans.Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration, blinkIterations,
                    sounds, WildIcons, WildEnumerator, viewReels, wildActivator)));

            seqActions.Add(new ParallelInterval(stopWilds));

            return seqActions;
        }

        /// <summary>
        /// Returns the row on which the long icon's anchor sits, used by the line animations to
        /// draw the icon at the right place.
        /// </summary>
        public int GetCorrectLongIconLine(IconIndex icon, int iconIndex, int rowIndex, int iconLength,
            List<int> viewReel)
        {
            // When every entry of the reel equals the icon's value, the view alone cannot show
            // where the long icon starts, so the stopped entity's drawable value is read instead.
            if (viewReel.All(ri => ri == icon.DrawableIndex))
            {
                var stopedEntity = engine.GetStopedEntity(icon.Reel, icon.Line);
                var v = stopedEntity.Get<int>(_drawableIndex);
                return icon.Line - (v - LongIconLineUtils.GetLongIconIndex(icon.DrawableIndex));
            }

            // In every other case the shared long-icon utility resolves the row from the
            // surrounding view icons.
            return LongIconLineUtils.GetCorrectLongIconLine(icon.DrawableIndex, icon.Line, iconLength, viewReel);
        }
    }
}
