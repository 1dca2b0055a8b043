/*
 * Installs an action plan builder that differs from the base one only in how a bonus win is
 * animated. ProcessEnvironment builds it from the environment's engine, line model, renderers and
 * activators, plus the slot params' wild icons and bonus icon list. That list is used when the
 * params implement ICustomBonusGraphicsSlotParams; otherwise it holds only icon 0.
 * BuildBonusLineAnimation gathers the winning lines, and the cells of lines starting on a bonus
 * icon, into two animation batches. It then hands them to the base class's sequence builder.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions.Interval;
using Evtero;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The action plans of a slot that names its bonus icons (ICustomBonusGraphicsSlotParams): a bonus's lines frame
    /// the icons of the lines that start with one of them, where the default plans take icon 0 for the bonus.
    /// </summary>
    public class CustomBonusActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        public override void ProcessEnvironment()
        {
            MachineEnvironment.AbstractActionPlanBuilder = new CustomBonusActionPlanBuilder(MachineEnvironment.ReelEngine,
                MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, MachineEnvironment.AnimationName,
                MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator, MachineEnvironment.FeatureActivator,
                _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator,
                (_graphicsSlotParams as ICustomBonusGraphicsSlotParams)?.BonusIcons ?? new List<int> { 0 });
        }

        private sealed class CustomBonusActionPlanBuilder : BaseActionPlanBuilder
        {
            /// <summary>
            /// Icon ids that make a line a bonus line when the line's first cell shows one of them.
            /// </summary>
            private readonly List<int> _bonusIcons;

            public CustomBonusActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
                string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
                IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<int> bonusIcons)
                : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator,
                    wildIcons, wildEnumerator)
            {
                _bonusIcons = bonusIcons;
            }

            /// <summary>All the win's lines, then the icons of those whose first icon is a bonus icon framed in yellow.</summary>
            public override AbstractIntervalAction BuildBonusLineAnimation(List<Line> winLines, List<List<int>> viewReels,
                ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
            {
                var data = new AnimationLinesData();
                var lines = new AnimationLinesDataItem();
                var bonusCells = new List<int>();
                foreach (var line in winLines)
                {
                    // FirstOrDefault gives 0 on an empty line, but the Count check short-circuits
                    // before that 0 is looked up. Cells are flat indexes: cell % reelCount is the
                    // reel and cell / reelCount the row. With 5 reels, cell 7 is reel 2, row 1.
                    var first = line.IconsIndexes.FirstOrDefault();
                    if (line.IconsIndexes.Count > 0 && _bonusIcons.Contains(viewReels[first % reelCount][first / reelCount]))
                    {
                        // Every cell of a qualifying line is added, so a cell shared by two bonus
                        // lines is listed, and framed, twice.
                        bonusCells.AddRange(line.IconsIndexes);
                    }
                    if (line.LineIndex != 0)
                    {
                        lines.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
                    }
                }
                // The first batch holds all the winning lines together; the second holds the
                // yellow frames and icons of the bonus cells, added after it.
                data.Add(lines);
                var icons = new AnimationLinesDataItem();
                foreach (var cell in bonusCells)
                {
                    // The frame is the cell's symbol bound outline from the line model, recoloured
                    // yellow.
                    icons.LinesBatch.Add(new ColoringLine(Color.Yellow, lineModel.GetSymbolBoundLine(cell).Line));
                    var reel = cell % reelCount;
                    var row = cell / reelCount;
                    icons.IconsBatch.Add(new IconIndex(reel, row, viewReels[reel][row]));
                }
                data.Add(icons);
                // Empty lists are passed for the extra actions, and the config's BlinkIterations
                // is passed as the iteration count for the two batches.
                return new SequenceInterval(MakeCustomSequenceActions(viewReels, new List<AbstractIntervalAction>(),
                    new List<AbstractIntervalAction>(), data, config, sounds, config.BlinkIterations));
            }
        }
    }
}
