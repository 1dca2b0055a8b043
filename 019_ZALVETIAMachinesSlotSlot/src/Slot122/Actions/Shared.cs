/*
 * Two reel actions for slot 122. The scatter line action animates only the icons of the win line
 * with index 0. It swaps the all-lines blink for a plain delay when no other line won. The stop
 * action for a single reel builds a series of steps in a fixed order: start the anticipators,
 * optionally accelerate the reel, delay, stop the reel, stop the anticipators, then play the
 * landing sound and icon animation. The constructor arguments are copied into readonly fields, and
 * the helper lambdas read these copies when the series runs.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ReelSlotsActions = ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.Actions
{
    class Slot122ScatterLineAction : ScatterLineAction
    {
        public Slot122ScatterLineAction(
            ReelsEngine.ReelEngine engine,
            List<List<int>> viewReels,
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            string animation,
            ISoundPlayerWrapper winLinesSound,
            ISoundPlayerWrapper spinSound,
            IEnumerable<int> scatterIcons) : base(engine, viewReels, winLines, lineModel, lineRenderer, config, animation, winLinesSound, spinSound, scatterIcons)
        {
        }
        protected override AnimationLinesDataItem CreateAnimationItem()
        {
            var animationLinesData = new AnimationLinesDataItem();
            var reelCount = Engine.ReelConfig.ReelCount;

            var line = WinLines.FirstOrDefault(winLine => winLine.LineIndex == 0);
            // Returns an empty item when no line has index 0 or that line has no icon list.
            if (line?.IconsIndexes == null)
            {
                return animationLinesData;
            }

            foreach (var icon in line.IconsIndexes)
            {
                // Each icon is a flat position counted row by row. The reel is the remainder and
                // the row is the quotient. For example, with 5 reels, icon 12 gives reel 2 and row
                // 2, so its value is read from ViewReels[2][2].
                var reelIndex = icon % reelCount;
                var iconIndex = icon / reelCount;
                var iconValue = ViewReels[reelIndex][iconIndex];
                animationLinesData.IconsBatch.Add(new IconIndex(reelIndex, iconIndex, iconValue, true));
            }

            return animationLinesData;
        }
        protected override AbstractIntervalAction AllLinesBlinkAction()
        {
            // The base blink runs only when some line other than 0 won. Otherwise a delay of the
            // same length keeps the timing. For example, BlinkDuration 100 with 3 iterations gives
            // 100 * 3 * 2 = 600, and the cast to int truncates any fraction.
            var needBlink = WinLines.Any(p => p.LineIndex != 0);
            return needBlink ? base.AllLinesBlinkAction() : new ReelSlotsActions.DelayAction((int)(Config.BlinkDuration * Config.BlinkIterations * 2));
        }
    }
    class Slot122SingleReelStopAction : ReelSlotsActions.Stop.SingleReelStopAction
    {
        /// <summary>
        /// Copies of the constructor arguments, which Build and its helper methods read.
        /// </summary>
        readonly ReelEngine _engine;
        readonly int _reelId;
        readonly IList<int> _iconsOnReel;
        readonly int _stopDelay;
        readonly bool _showAnticipation;
        readonly IAnticipationConfig _config;
        readonly bool _accelerateReel;
        readonly IReelSoundModel _sounds;
        readonly IReelAnimationActivator _anticipatorActivator;
        readonly bool _iconAnticipate;

        public Slot122SingleReelStopAction(
            ReelsEngine.ReelEngine engine,
            int reelId,
            IList<int> iconsOnReel,
            int stopDelay,
            bool showAnticipation,
            IAnticipationConfig config,
            bool accelerateReel,
            IReelSoundModel sounds, 
            IReelAnimationActivator anticipatorActivator,
            bool iconAnticipate) : base(engine, reelId, iconsOnReel, stopDelay, showAnticipation, config, accelerateReel, sounds, anticipatorActivator)
        {
            _engine = engine;
            _reelId = reelId;
            _iconsOnReel = iconsOnReel;
            _stopDelay = stopDelay;
            _showAnticipation = showAnticipation;
            _config = config;
            _accelerateReel = accelerateReel;
            _sounds = sounds;
            _anticipatorActivator = anticipatorActivator;
            _iconAnticipate = iconAnticipate;
        }
        /// <summary>
        /// The actions run in series, so their order in the list is the order on screen.
        /// </summary>
        protected override AbstractIntervalAction Build()
        {
            var actions = new List<AbstractIntervalAction>();

            if (_showAnticipation)
            {
                // Adds one start step per configured anticipation icon. Each step fires only if
                // that icon's reel list contains this reel.
                for (int iconNo = 0; iconNo < _config.AnticipationIcons.Length; iconNo++)
                {
                    actions.AddRange(ShowReelAnticipator(iconNo));
                }
            }

            if (_accelerateReel)
            {
                // The new velocity is purely vertical, with x set to 0, at the configured
                // anticipated spin speed. The acceleration sound is queued just before the
                // velocity change.
                var velocity = new Vector2D(0, (float)_config.AnticipatedSpinSpeed);
                actions.Add(new ReelSlotsActions.Sounds.PlaySoundAction(_sounds.GetReelAccelerationSound()));
                actions.Add(new Slot122ChangeVelocityFromReelAction(_engine, _reelId, velocity, _config.AcceleratedDuration));
            }

            // The stop delay comes after any acceleration, so it counts from the end of the
            // velocity change step.
            actions.Add(new ReelSlotsActions.DelayAction(_stopDelay));
            actions.Add(new ReelSlotsActions.Stop.ReelStopAction(_engine, _reelId, _iconsOnReel));

            if (_showAnticipation)
            {
                // Waits for the reel to land before stopping the anticipators, so they stay on
                // while the reel is still moving.
                actions.Add(new ReelSlotsActions.Stop.WaitForReelStop(_engine, _reelId));
                actions.Add(BuildStopReelAnticipatorActivator(_reelId));
            }

            if(_iconAnticipate)
            {
                // The symbol sound and animation must wait for the reel to land, because they play
                // on the final symbols (landed already where the anticipation waited for it: a second
                // wait would hear no landing).
                if (!_showAnticipation)
                    actions.Add(new ReelSlotsActions.Stop.WaitForReelStop(_engine, _reelId));
                // The sound is looked up by reel and by the first anticipation icon found on this
                // reel's stopped icons.
                actions.Add(new ReelSlotsActions.Sounds.PlaySoundAction(_sounds.GetAnticipatorSound(_reelId, GetAnticipationIconIndex())));
                actions.Add(new FuncIntervalAction(() => {
                    StartIconActivator();
                }, true));
                // Keeps the icon animation running for 800 units of the delay action. After that,
                // the icon activators are stopped.
                actions.Add(new ReelSlotsActions.DelayAction(800));
                actions.Add(new FuncIntervalAction(() => {
                    StopCompositeActivator(_reelId);
                }, true));
            }

            return new SeriesAction(actions);
        }
        /// <summary>
        /// Checks the icons in AnticipationIcons order, not in reel order. If several are present,
        /// the first configured one wins. When none is present, it returns 0, which is passed to
        /// the sound lookup unchanged.
        /// </summary>
        private int GetAnticipationIconIndex()
        {
            for (int iconNo = 0; iconNo < _config.AnticipationIcons.Length; iconNo++)
            {
                if(_iconsOnReel.Contains(_config.AnticipationIcons[iconNo]))
                {
                    return _config.AnticipationIcons[iconNo];
                }
            }
            return 0;
        }
        protected IEnumerable<AbstractIntervalAction> ShowReelAnticipator(int index)
        {
            var actions = new List<AbstractIntervalAction>();
            int anticipatedIconId = _config.AnticipationIcons[index];
            // The position is computed once, when the series is built. If the icon is not on this
            // reel, IndexOf gives -1 and that value reaches Start.
            int iconPosition = _iconsOnReel.IndexOf(anticipatedIconId);
            actions.Add(new FuncIntervalAction(() =>
            {
                // Without an activator, the step does nothing and the series continues.
                if (_anticipatorActivator == null)
                {
                    return;
                }

                // The activator is started only when this icon's reel list contains this reel.
                // AnticipationReels is indexed like AnticipationIcons, so both arrays need the
                // same length.
                if (Array.IndexOf(_config.AnticipationReels[index], _reelId) != -1)
                {
                    _anticipatorActivator.Start(_reelId, iconPosition, anticipatedIconId, index);
                }
            }, true));

            return actions;
        }
        protected AbstractIntervalAction BuildStopReelAnticipatorActivator(int reelId)
        {
            return new FuncIntervalAction(() =>
            {
                if (_anticipatorActivator == null)
                {
                    return;
                }

                // Stops the anticipator for each icon index whose reel list includes this reel,
                // which mirrors the start condition in ShowReelAnticipator. The icon index goes in
                // the second and fourth arguments, with -1 in the third.
                for (int iconNo = 0; iconNo < _config.AnticipationIcons.Length; iconNo++)
                {
                    if (Array.IndexOf(_config.AnticipationReels[iconNo], reelId) != -1)
                    {
                        _anticipatorActivator.Stop(reelId, iconNo, -1, iconNo);
                    }
                }
            }, true);
        }
        /// <summary>
        /// Picks the first configured anticipation icon present on the reel. It returns silently if
        /// none is present or no icon activator is wrapped.
        /// </summary>
        private void StartIconActivator()
        {
            int anticipateIconIndex = 0;
            bool isIconfind = false;
            for (int i = 0; i < _config.AnticipationIcons.Length; i++)
            {
                int icon = _config.AnticipationIcons[i];
                if (_iconsOnReel.Contains(icon))
                {
                    anticipateIconIndex = i;
                    isIconfind = true;
                    break;
                }
            }
            if(!isIconfind)
            {
                return;
            }

            int iconType = _config.AnticipationIcons[anticipateIconIndex];
            var activator = GetIconActivator(iconType);
            if (activator != null)
            {
                int number = _iconsOnReel.IndexOf(iconType);
                // The icon id is passed as both the icon and the animation number. The position is
                // the icon's first index on this reel.
                activator.Start(_reelId, number, iconType, iconType);
            }
        }
        private void StopCompositeActivator(int reelId)
        {
            // Only a composite activator is searched. Any other activator type makes this step do
            // nothing.
            var activator = _anticipatorActivator as CompositeReelAnimationActivator;
            if (activator == null)
            {
                return;
            }

            foreach (IReelAnimationActivator activatorItem in activator.WrapedActivators)
            {
                // Only icon activators are stopped, once per configured anticipation icon, with
                // position 0 and -1 as the last argument. Other wrapped activators are left
                // running.
                if (activatorItem is Slot122AnticipateIconsActivator)
                {
                    for (int i = 0; i < _config.AnticipationIcons.Length; i++)
                    {
                        activatorItem.Stop(reelId, 0, _config.AnticipationIcons[i], -1);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the first icon activator wrapped in the composite activator. It returns null
        /// when there is no composite or the composite wraps no icon activator.
        /// </summary>
        private Slot122AnticipateIconsActivator GetIconActivator(int animatoinNumber)
        {
            var activator = _anticipatorActivator as CompositeReelAnimationActivator;
            Slot122AnticipateIconsActivator iconActivator = null;
            if (activator == null)
            {
                return null;
            }

            foreach (IReelAnimationActivator activatorItem in activator.WrapedActivators)
            {
                if (activatorItem is Slot122AnticipateIconsActivator)
                {
                    iconActivator = activatorItem as Slot122AnticipateIconsActivator;
                    break;
                }
            }

            return iconActivator;
        }
    }
}
