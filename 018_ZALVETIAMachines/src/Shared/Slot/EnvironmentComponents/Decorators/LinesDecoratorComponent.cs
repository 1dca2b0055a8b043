using System.Collections.Generic;
using System.Linq;
using Evtero.Polyline;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MultiEngine;
using ColoringLine = ReelsEngine.Lines.ColoringLine;
using IMultiEngineReelsLinesObject = ZALVETIA.Machines.Core.ReelsSceneObjects.IMultiEngineReelsLinesObject;
using IReelsLinesObject = ZALVETIA.Machines.Core.ReelsSceneObjects.IReelsLinesObject;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators
{
    /// <summary>
    /// Passes the slot's line model and the layer its win lines are drawn on (made as the slot loads, in the reels
    /// engine's form) on in the machines' core form, as ILineModelProvider and IReelsLinesObject: the same lines, the
    /// same drawn list; on several engines, as IMultiEngineReelsLinesObject, that layer for each engine (the engines
    /// draw their lines on the slot's one layer, as the spin animations hand it to each).
    /// </summary>
    public class LinesDecoratorComponent : SlotComponent, ILineModelProvider, IReelsLinesObject, IMultiEngineReelsLinesObject
    {
        private CoreLineModel _lineModel;

        public ILineModel LineModel
        {
            get
            {
                var model = MachineEnvironment?.LineModel;
                if (model != null && _lineModel?.Inner != model)
                {
                    _lineModel = new CoreLineModel(model);
                }
                return model == null ? null : _lineModel;
            }
        }

        public List<ColoringLine> DrawableLines => MachineEnvironment?.LineRenderObject?.DrawableLines;

        public IReadOnlyList<IReelsLinesObject> MultiLinesRenderObjects =>
            Enumerable.Repeat<IReelsLinesObject>(this, (MachineEnvironment as MultiEngineMachineEnvironment)?.EnginesCount ?? 1).ToList();

        private sealed class CoreLineModel : ILineModel
        {
            public CoreLineModel(ReelsEngine.Lines.ILineModel inner)
            {
                Inner = inner;
            }

            public ReelsEngine.Lines.ILineModel Inner { get; }

            public int LineCount => Inner.LineCount;

            public int SymbolBoundLineCount => Inner.SymbolBoundLineCount;

            public int ReelBoundLineCount => Inner.ReelBoundLineCount;

            public ColoringLine GetLine(int index) => Inner.GetLine(index);

            public PolylinePoints GetLineData(int index) => Inner.GetLineData(index);

            public ColoringLine GetSymbolBoundLine(int index) => Inner.GetSymbolBoundLine(index);

            public PolylinePoints GetSymbolBoundLineData(int index) => Inner.GetSymbolBoundLineData(index);

            public ColoringLine GetReelBoundLine(int index, int icon) => Inner.GetReelBoundLine(index, icon);

            public PolylinePoints GetReelBoundLineData(int reelIndex, int icon) => Inner.GetReelBoundLineData(reelIndex, icon);
        }
    }
}
