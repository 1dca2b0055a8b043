using System;
using System.Collections.ObjectModel;
using System.Linq;
using ReelsEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The icon enumerators of a slot with several reel engines, one an engine, put into the environment before the
    /// engines are made: each lays its engine's strips out as the slot's enumerator does, with the icons its engine's
    /// random function gives where the strips leave a cell to fill (the machines pick them by engine); the slot's own
    /// enumerator is the first engine's.
    /// </summary>
    public class MultiEngineIconEnumeratorComponent : IconEnumeratorComponent
    {
        protected readonly Random Random = new Random();
        protected MultiEngineMachineEnvironment _multiEnvironment;

        public override void ProcessEnvironment()
        {
            _multiEnvironment = (MultiEngineMachineEnvironment)MachineEnvironment;
            var parameters = _multiEnvironment.MultiSlotParams.Params;
            _multiEnvironment.MultiIconEnumerators = new ReadOnlyCollection<IIconEnumerator>(Enumerable.Range(0, parameters.Count)
                .Select(engine => (IIconEnumerator)new SymbolEnumerator(parameters[engine].SlotColumns, parameters[engine].SlotRows,
                    parameters[engine].SuperSymbols, GetIconsRandomFunc(engine)))
                .ToList());
            MachineEnvironment.IconEnumerator = _multiEnvironment.MultiIconEnumerators[0];
            base.ProcessEnvironment();
        }

        /// <summary>The icon an engine's enumerator fills a cell of a reel with: by default the slot parameters' (the reel's index).</summary>
        protected virtual Func<int, int> GetIconsRandomFunc(int index)
        {
            return reel => reel;
        }
    }
}
