/*
 * Specializes the base action-plan builder for game 104 in two ways. In excluded-line data, wild
 * icons get their line reset to zero. Regular win-line sequences are replaced by one repeated
 * splash-line animation. The constructor reduces the wild icon descriptors once to a list of icon
 * indexes used for lookups, and the splash animation object comes from the caller.
 */
using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using System;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using static Evtero.Actions.Repeat;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using Evtero.Tools;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using Evtero;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot104
{
    internal class DiamondSantaActionPlanBuilder : BaseActionPlanBuilder
    {
        /// <summary>
        /// Icon indexes of every wild icon, matched against each prepared icon's DrawableIndex;
        /// Contains is a linear scan per icon.
        /// </summary>
        private readonly List<int> _wildIcons;
        private readonly DiamondSantaSplashLineAnimation _splashLineAnimation;

        public DiamondSantaActionPlanBuilder(ReelEngine engine,
                                           ILineModel lineModel,
                                           IReelsLinesObject lineRenderer,
                                           string animationName,
                                           IList<IReelAnimationActivator> anticipatorActivator,
                                           IReelAnimationActivator wildActivator,
                                           IReelAnimationActivator featureActivator,
                                           List<IconDescr> wildIcons,
                                           IWildEnumerator wildEnumerator,
                                           DiamondSantaSplashLineAnimation splashLineAnimation)
            : base(
                engine,
                lineModel,
                lineRenderer,
                animationName,
                anticipatorActivator,
                wildActivator,
                featureActivator,
                wildIcons,
                wildEnumerator)
        {
            _splashLineAnimation = splashLineAnimation;
            _wildIcons = wildIcons.Select(x => x.IconIndex).ToList();
        }

        protected override AnimationLinesDataItem MakeExcludedLineDataItem(Line winLine, List<List<int>> viewReels, int wildIconIndex = -1)
        {
            // The base builds the full item first; this override only changes icons that are wild
            // after the fact.
            var data = base.MakeExcludedLineDataItem(winLine, viewReels, wildIconIndex);
            foreach (var preparedIcon in data.IconsBatch)
            {
                // Only icons whose drawable index is a wild are touched; all other icons keep the
                // line value the base assigned.
                if (_wildIcons.Contains(preparedIcon.DrawableIndex))
                {
                    preparedIcon.Line = 0;
                }
            }
            return data;
        }

        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {

            // The whole regular sequence is a single RepeatInterval around the splash animation,
            // driven by the config's blink duration, the given iteration count, the view reels and
            // the sound model.
            return new List<AbstractIntervalAction>
            {
                new RepeatInterval(_splashLineAnimation.StartLineAnimation(engine, lineRenderer, data, animationName, config.BlinkDuration, blinkIterations, viewReels, sounds))
            };
        }
    }
}
