/*
 * Respins icon setter for the double grid that keeps the base behavior except that blanking a
 * position does nothing.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Slot.Config;
using ZALVETIA.Machines.Shared.Slot.IconsSetter;
using ZALVETIA.Machines.Shared.Slot.SlotMode;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using Evtero.Entities;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.IconsSetter
{
    public class Slot451DoubleGridIconsSetter : SlotReSpinsIconSetterBase
    {
        private readonly DefaultParamsConfig    _paramsConfig;
        private readonly Slot451SwitcherConfig  _switcherConfig;
        
        private readonly DefaultModeEngineAggregationProvider _modeEngineAggregationProvider;
        
        /// <summary>
        /// emptyIconId and modeEnginesProvider are passed to the base class; the other three
        /// arguments are only stored in fields.
        /// </summary>
        public Slot451DoubleGridIconsSetter(int emptyIconId, ISlotModeEnginesProvider modeEnginesProvider,
                                            DefaultParamsConfig paramsConfig, Slot451SwitcherConfig switcherConfig,
                                            DefaultModeEngineAggregationProvider modeEngineAggregationProvider
        ) : base(emptyIconId, modeEnginesProvider)
        {
            _paramsConfig      = paramsConfig;
            _switcherConfig    = switcherConfig;
            _modeEngineAggregationProvider = modeEngineAggregationProvider;
        }

        
        /// <summary>
        /// Left empty so the grid keeps its icons: a call that would set the empty icon at
        /// iconIndex leaves that position unchanged. Anything in the base class that relies on this
        /// method to clear a cell will therefore see the old icon remain.
        /// </summary>
        public override void SetEmptyIconByPosition(IconIndex iconIndex) { }
    }
}
