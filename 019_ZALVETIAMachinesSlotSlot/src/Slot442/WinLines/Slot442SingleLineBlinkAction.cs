/*
 * Animates the icons of one winning line and adds the double-paying symbol's win action to any
 * icon that has one. The actions are placed in one series in this order: each animated icon's
 * start group, then a single wait as long as the longest of their animations, then every stop
 * action. Non-animated icons in the batch are skipped entirely.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.DoublePayingSymbols.Controller;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.WinLines
{
    internal class Slot442SingleLineBlinkAction : SingleLineBlinkAction
    {
        private readonly Slot442DoublePayingSymbolsFeatureController _doublePayingSymbolsFeatureController;

        public Slot442SingleLineBlinkAction(
            IReelEngine engine,
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            string animation,
            AnimationLinesDataItem animationData,
            Slot442DoublePayingSymbolsFeatureController doublePayingSymbolsFeatureController,
            string singleAnimName = null
        ) : base(engine, winLines, lineModel, lineRenderer, config, animation, animationData, singleAnimName)
        {
            _doublePayingSymbolsFeatureController = doublePayingSymbolsFeatureController;
        }

        protected override AbstractIntervalAction CreateLineAnimation()
        {
            var actions = new List<AbstractIntervalAction>();
            var endAnimations = new List<AbstractIntervalAction>();

            // The wait uses the duration of the longest animated icon in the batch.
            var lengthIconAnimation = 0f;

            // For example, icon animations of 800 ms and 1200 ms give a wait of 1200 ms, so both
            // icons are stopped after the longer one.
            foreach (var icon in _animationData.IconsBatch)
            {
                if (icon.IsAnimated)
                {
                    // The length is read from the animation selected by _singleAnimName, which is
                    // null unless the constructor receives one.
                    var iconDuration = Engine.IconModel.Icon(icon.DrawableIndex)
                        .GetAnimation(_singleAnimName)
                        .DurationInMilliseconds;
                    if (iconDuration > lengthIconAnimation)
                    {
                        lengthIconAnimation = iconDuration;
                    }

                    var animations = new List<AbstractIntervalAction>
                    {
                        StartAnimationOnIcon(icon.Reel, icon.Line)
                    };

                    if (_doublePayingSymbolsFeatureController.UiControlsDict.ContainsKey(icon))
                    {
                        animations.Add(_doublePayingSymbolsFeatureController.UiControlsDict[icon].WinAction());
                    }
                    
                    // Each icon's start and overlay are grouped in parallel so that the overlay
                    // begins together with its icon.
                    actions.Add(new ParallelInterval(animations));
                    endAnimations.Add(StopAnimationOnIcon(icon.Reel, icon.Line));
                }
            }

            // lengthIconAnimation starts at 0 and only rises, so both branches produce a
            // non-negative wait; with no animated icons the series holds only a 0 ms wait.
            actions.Add(lengthIconAnimation > 0
                ? new EmptyIntervalAction(lengthIconAnimation)
                : new EmptyIntervalAction(0));
            actions.AddRange(endAnimations);

            return new SeriesAction(actions);
        }
    }
}
