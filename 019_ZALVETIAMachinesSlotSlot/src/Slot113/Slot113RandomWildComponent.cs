/*
 * Plays the random wild feature: on a winning spin outside free spins that shows icons with id 14,
 * a panther object runs across the columns. Each such icon gets a pooled rubin object, which plays
 * a line and then a bang animation and adds a sticky icon at that cell. CreateAnimationActions
 * runs two actions in parallel: the main sequence of intro, panther runs, outro and base
 * animation, and a set of delayed rubin actions whose waits are summed from the main sequence's
 * durations. Run then marks the found cells' stopped entities, clears the sticky icons and resets
 * the stored list, so it must follow CreateAnimationActions for the same spin.
 */
using System.Collections.Generic;
using System.Linq;

using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.SlotCommon;

using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V2;

using ReelsEngine;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot113
{
    #region Using Directives

    using System;

    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.ReelEngineExtentions;

    using Evtero.Components;

    using Slots.Common.Machines;

    #endregion

    internal class Slot113RandomWildComponent : Slot113BaseWildComponent, IRunnerComponent
    {
        #region IconInfo

        /// <summary>
        /// Cell of one id 14 icon; Index is its place in the scan order and selects the rubin
        /// object that animates it.
        /// </summary>
        private class IconInfo
        {
            public int ReelIndex;

            public int LineIndex;

            public int Index;
        }

        #endregion

        #region Constants

        /// <summary>
        /// A spin with this many icons or fewer always uses a single pass.
        /// </summary>
        private const int MAX_ICONS_FOR_ONE_PASS = 3;

        /// <summary>
        /// Percent chance that a spin with more icons still uses a single pass; the remaining spins
        /// get two passes.
        /// </summary>
        private const int TWO_PASS_PROBABILITY = 50;

        /// <summary>
        /// Number of rubins created at initialization; CreateAnimationActions adds more when a spin
        /// shows more icons.
        /// </summary>
        private const int PRE_CREATED_RUBINS_COUNT = 4;

        #endregion

        #region Fields

        private SceneObject _pantherObject;

        private readonly List<SceneObject> _rubinObjects = new List<SceneObject>();

        /// <summary>
        /// Icons found by the latest CreateAnimationActions, or null when it found none or Run has
        /// consumed them.
        /// </summary>
        private List<IconInfo> _stickyIcons;

        private IResourceFactory _resourceFactory;

        private readonly Random _random = new Random();

        #endregion

        public Slot113RandomWildComponent(
            Slot113Config config,
            Slot113DoorOpenerComponent doorOpenerComponent)
            : base(config, doorOpenerComponent)
        {
        }

        #region Overridden Methods

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _resourceFactory = context.ResourceFactory;
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            _pantherObject = scene.FindById<SceneObject>("pink_panther");
        }

        public override void Initialize()
        {
            base.Initialize();
            CreateRubins(PRE_CREATED_RUBINS_COUNT);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Loads count rubin objects under the sticky holder with draw order 3; a load that returns
        /// null is skipped, so the pool can end up smaller than asked.
        /// </summary>
        private void CreateRubins(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var rubin = _resourceFactory.Load<SceneObject>("slot/rubin.object");
                if (rubin != null)
                {
                    rubin.DrawOrder = 3;
                    _stickyHolder.AddChild(rubin);
                    _rubinObjects.Add(rubin);
                }
            }
        }
        #endregion

        #region Animation
        
        /// <summary>
        /// Scans the reels column by column, row by row, and returns every cell with icon id 14,
        /// numbered from 0; it returns null rather than an empty list when there are none. For
        /// example, id 14 at reel 0 row 2 and at reel 3 row 1 gives Index 0 and 1.
        /// </summary>
        private List<IconInfo> GetWildIcons(List<List<int>> viewReels)
        {
            List<IconInfo> result = null;
            int index = 0;
            for (int reel = 0; reel < viewReels.Count; reel++)
            {
                for (int line = 0; line < viewReels[reel].Count; line++)
                {
                    if (viewReels[reel][line] == 14)
                    {
                        if (result == null)
                        {
                            result = new List<IconInfo>();
                        }

                        result.Add(
                            new IconInfo
                            {
                                ReelIndex = reel,
                                LineIndex = line,
                                Index = index++
                            });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Appends one list per slot column, in column order, even when a column has no icons, so
        /// each pass always has SlotColumns entries.
        /// </summary>
        private void SplitByReels(List<List<IconInfo>> destination, List<IconInfo> source)
        {
            for (int reel = 0; reel < MachineEnvironment.SlotParams.SlotColumns; reel++)
            {
                destination.Add(source.Where(a => a.ReelIndex == reel).ToList());
            }
        }

        /// <summary>
        /// Returns one or two passes, each a per-column list of icons. A second pass is used only
        /// when there are more than MAX_ICONS_FOR_ONE_PASS icons and the random draw misses the
        /// single-pass chance. In that case the icons are shuffled and split at a random pivot from
        /// 1 to Count - 1, e.g. 5 icons and pivot 2 put two icons in the forward pass and three in
        /// the backward pass.
        /// </summary>
        private List<List<List<IconInfo>>> GetRunPasses(List<IconInfo> icons)
        {
            List<List<List<IconInfo>>> result = new List<List<List<IconInfo>>>();
            result.Add(new List<List<IconInfo>>());

            if (icons.Count <= MAX_ICONS_FOR_ONE_PASS ||
                _random.Next(0, 100) < TWO_PASS_PROBABILITY)
            {
                SplitByReels(result[0], icons);
                return result;
            }

            result.Add(new List<List<IconInfo>>());

            var randomIcons = icons.OrderBy(a => _random.Next()).ToList();
            int pivot = _random.Next(1, icons.Count);
            var forwardItems = randomIcons.GetRange(0, pivot);
            var backwardItems = randomIcons.GetRange(pivot, icons.Count - pivot);

            SplitByReels(result[0], forwardItems);
            SplitByReels(result[1], backwardItems);
            // The backward pass's column lists are reversed so that it runs from the last column
            // to the first.
            result[1].Reverse();

            return result;
        }

        /// <summary>
        /// Moves this icon's rubin to the icon's column and returns its animation named state plus
        /// the row, e.g. "line2"; a null icon or an index past the pool gives an empty action.
        /// </summary>
        private AbstractIntervalAction GetRubinAnimation(IconInfo icon, string state)
        {
            if (icon == null || icon.Index >= _rubinObjects.Count)
            {
                return new EmptyIntervalAction(0);
            }
            var rubin = _rubinObjects[icon.Index];
            rubin.TransformModel.Position = new Vector2D(
                _symbolSize.X * icon.ReelIndex, 0);
            return rubin.GetAnimation(state + icon.LineIndex);
        }

        /// <summary>
        /// Panther animation "runf_" or "runb_" plus index; indexes 1 to SlotColumns are the column
        /// steps, and the caller uses SlotColumns + 1 as the release step.
        /// </summary>
        private AbstractIntervalAction GetPantherAnimation(int index, bool isForward)
        {
            string key = isForward ? "runf_" : "runb_";
            return _pantherObject.GetAnimation(key + index);
        }

        /// <summary>
        /// Plays the rubin bang in parallel with adding a sticky icon with id 14 at the icon's cell
        /// to the sticky icons scene.
        /// </summary>
        private AbstractIntervalAction GetStickyAnimation(IconInfo icon)
        {
            AbstractIntervalAction rubinBangAction = GetRubinAnimation(icon, "bang");
            AbstractIntervalAction dummyAction = new FuncIntervalAction(delegate()
                    {
                        IconsInfo iconsInfo = new IconsInfo
                                                  {
                                                      Icon = _stickyIcon,
                                                      Id = 14,
                                                      Position =
                                                          GetPositionInReel(
                                                              icon.ReelIndex,
                                                              icon.LineIndex)
                                                  };
                        _stickyIconsScene.DrawableIcons.Add(iconsInfo);
                    }, true);


            return new ParallelInterval(rubinBangAction, dummyAction);
        }

        #endregion

        #region Private Methods

        private Vector2D GetPositionInReel(int reelIndex, int lineIndex)
        {
            return new Vector2D(_symbolSize.X * reelIndex, _symbolSize.Y * lineIndex);
        }

        #endregion

        /// <summary>
        /// Returns the base animation without the feature in free spins, for a null response, for a
        /// zero win, or when there are no id 14 icons.
        /// </summary>
        protected override AbstractIntervalAction CreateAnimationActions(
            SpinResponse spinResponse,
            AbstractIntervalAction baseAnimation)
        {
            if (_slotStateListener.IsFreeSpins || spinResponse == null ||
                spinResponse.WinAmount == 0)
            {
                return baseAnimation;
            }

            _stickyIcons = GetWildIcons(spinResponse.ViewReels);
            if (_stickyIcons == null)
            {
                return baseAnimation;
            }

            // Grows the pool so that every icon index has a rubin.
            if(_rubinObjects.Count < _stickyIcons.Count)
            {
                CreateRubins(_stickyIcons.Count - _rubinObjects.Count);
            }

            var result = new List<AbstractIntervalAction>();
            var stickAnimations = new List<AbstractIntervalAction>();

            var passes = GetRunPasses(_stickyIcons);

            result.Add(_disableControllsAction);
            result.Add(this.GetMuteSoundAnimation());
            result.Add(Sounds.PlayLooping(_bgSound.ToSoundWrapper()));
            result.Add(GetShowFadeAnimation());
            result.Add(GetDoorOpenAnimation());

            // t tracks elapsed time in the main sequence, starting from the end of the intro.
            float t = result.Sum(x => x.DurationInMilliseconds);

            for (int p = 0; p < passes.Count; p++)
            {
                for (int r = 0; r < passes[p].Count; r++)
                {
                    // Forward animations are used for the first pass and backward ones for the
                    // second; r + 1 counts steps within the pass, so in the reversed second pass
                    // step 1 runs over the last column.
                    var runAnimation = GetPantherAnimation(r + 1, p == 0);
                    t += runAnimation.DurationInMilliseconds;
                    result.Add(runAnimation);
                    var actions = new List<AbstractIntervalAction>();
                    for (int i = 0; i < passes[p][r].Count; i++)
                    {
                        var icon = passes[p][r][i];
                        var lineAnimation = GetRubinAnimation(icon, "line");
                        var stickyAnimation = GetStickyAnimation(icon);
                        actions.Add(new SequenceInterval(lineAnimation, stickyAnimation));
                    }

                    // Waits until this column's run has ended in the main sequence, then plays the
                    // line and bang of all its icons at once; e.g. an 800 ms intro and a 300 ms
                    // first run start the first column's rubins at 1100 ms.
                    var lineWait = new EmptyIntervalAction((int)Math.Round(t));
                    stickAnimations.Add(
                        new SequenceInterval(lineWait, new ParallelInterval(actions)));
                }

                // The release step after each pass is added to t, so the second pass's waits fall
                // after it.
                var releaseAnimation =
                    GetPantherAnimation(MachineEnvironment.SlotParams.SlotColumns + 1, p == 0);
                t += releaseAnimation.DurationInMilliseconds;
                result.Add(releaseAnimation);
            }

            result.Add(GetDoorCloseAnimation());
            result.Add(GetHideFadeAnimation());
            result.Add(new StopSoundAction(_bgSound.ToSoundWrapper()));
            result.Add(GetPlaySoundAnimation());
            result.Add(_enableControllsAction);
            result.Add(baseAnimation);
            // Both halves start together, which lets the delays in stickAnimations line up with
            // the main sequence.
            return new ParallelInterval(new SequenceInterval(result),
                new ParallelInterval(stickAnimations));
        }

        /// <summary>
        /// Does nothing unless CreateAnimationActions stored icons for this spin; the awaiter is
        /// never held here.
        /// </summary>
        public void Run(Awaiter<bool> awaiter)
        {
            if (_stickyIcons == null)
            {
                return;
            }

            _stickyIconsScene.DrawableIcons.Clear();

            for (int i = 0; i < _stickyIcons.Count; i++)
            {
                // Each stored cell's stopped entity gets drawable index 14, and missing entities
                // are skipped; this happens before the sticky icon entities are removed.
                var entity = _reelEngine.GetStopedEntity(_stickyIcons[i].ReelIndex, _stickyIcons[i].LineIndex);

                if (entity != null)
                {
                    entity.AddComponent(ComponentNames.DrawableIndex, 14);
                }
            }

            _reelEngine.EntitiesEngine.RemoveAllStickyIconEntities();

            // Reset so that a later Run without newly found icons returns early.
            _stickyIcons.Clear();
            _stickyIcons = null;
        }
    }
}
