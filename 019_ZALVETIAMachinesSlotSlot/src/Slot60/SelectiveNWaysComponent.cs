/*
 * Replaces the environment's action plan builder with a ways builder that post-processes the
 * single-line animation data. For the long icons chosen in the constructor, it moves each animated
 * cell to the row its long icon is drawn on, then drops duplicate entries. Other icons pass
 * through unchanged, so only ids in longIcons that also appear among the graphics params' long
 * icons are affected.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.LongIcons;
using ZALVETIA.Machines.Slot.SlotCommon.Slot49;

namespace ZALVETIA.Machines.Slot.Slot.Slot60
{
    /// <summary>
    /// Gives a ways slot with long icons its action plans: the ways' (NWaysActionPlanBuilderComponent's, the mini
    /// games' lines left out by index), where the icons it selects (the long wild) play once each, on their long
    /// icon's row, as the long icons' action plans play them, and not once on every cell they cover.
    /// </summary>
    public class SelectiveNWaysComponent : NWaysActionPlanBuilderComponent
    {
        private readonly List<int> _longIcons;

        public SelectiveNWaysComponent(List<int> longIcons, List<int> miniGameIndexes) : base(miniGameIndexes)
        {
            _longIcons = longIcons;
        }

        public override void ProcessEnvironment()
        {
            // The selected long icons are the graphics params' long icons whose IconIndex is in
            // _longIcons; when the params have no long icons, the list is empty and the override
            // below changes nothing but the dedupe.
            MachineEnvironment.AbstractActionPlanBuilder = new SelectiveNWaysActionPlanBuilder(MachineEnvironment.ReelEngine,
                MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, MachineEnvironment.AnimationName,
                MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator,
                MachineEnvironment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator,
                _miniGameIndexes, _graphicsSlotParams.LongIcons?.Where(icon => _longIcons.Contains(icon.IconIndex)).ToList()
                    ?? new List<IconDescr>());
        }

        private class SelectiveNWaysActionPlanBuilder : NWaysActionPlanBuilder
        {
            private readonly List<IconDescr> _longIcons;

            public SelectiveNWaysActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
                string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
                IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator,
                List<int> miniGameIndexes, List<IconDescr> longIcons)
                : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator,
                    wildIcons, wildEnumerator, miniGameIndexes)
            {
                _longIcons = longIcons;
            }

            protected override AnimationLinesData CreateAnimationSingleLinesData(List<Line> winLines, List<List<int>> viewReels)
            {
                var data = base.CreateAnimationSingleLinesData(winLines, viewReels);
                foreach (var item in data)
                {
                    foreach (var icon in item.IconsBatch)
                    {
                        // Icons are matched by drawable index; for example, a long wild of length
                        // 3 seen on rows 0, 1 and 2 of one reel has each cell's Line replaced by
                        // the row LongIconLineUtils computes from that reel's view column.
                        var longIcon = _longIcons.FirstOrDefault(descr => descr.IconIndex == icon.DrawableIndex);
                        if (longIcon != null)
                        {
                            icon.Line = LongIconLineUtils.GetCorrectLongIconLine(icon.DrawableIndex, icon.Line, longIcon.Length,
                                viewReels[icon.Reel]);
                        }
                    }
                    // The batch is refilled in place from its distinct entries in first-seen
                    // order, using the entry type's own equality; the list object stays the one
                    // the data holds.
                    var once = item.IconsBatch.Distinct().ToList();
                    item.IconsBatch.Clear();
                    item.IconsBatch.AddRange(once);
                }
                return data;
            }
        }
    }
}
