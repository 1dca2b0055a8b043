/*
 * Places the empty icon on one cell of the double re-spins layout, where two slots sit side by
 * side and share one global reel numbering. The global reel index picks the left or right slot and
 * is turned into that slot's local reel. The line picks one engine from that slot's engine list,
 * and the base helper then writes the empty icon there.
 */
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Slot.IconsSetter;
using ZALVETIA.Machines.Shared.Slot.SlotMode;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.IconsSetter
{
    internal class Slot409DoubleRsIconsSetter : SlotReSpinsIconSetterBase
    {
        private readonly Slot409ParamsConfig _paramsConfig;
        private readonly Slot409SwitcherConfig _switcherConfig;
        private readonly DefaultModeEngineAggregationProvider _modeEngineAggregationProvider;
        
        public Slot409DoubleRsIconsSetter(int emptyIconId, 
            Slot409ParamsConfig paramsConfig,
            Slot409SwitcherConfig switcherConfig,
            DefaultModeEngineAggregationProvider modeEngineAggregationProvider,
            ISlotModeEnginesProvider modeEnginesProvider)
            : base(emptyIconId, modeEnginesProvider)
        {
            _paramsConfig = paramsConfig;
            _switcherConfig = switcherConfig;
            _modeEngineAggregationProvider = modeEngineAggregationProvider;
        }

        public override void SetEmptyIconByPosition(IconIndex iconIndex)
        {
            int slotId = iconIndex.Reel < _paramsConfig.ReelCount
                ? _switcherConfig.DoubleReSpinsSlotLeftId 
                : _switcherConfig.DoubleReSpinsSlotRightId;
            // Example with ReelCount 5: global reel 3 stays reel 3 on the left slot, while global
            // reel 7 becomes reel 2 on the right slot.
            int reel = iconIndex.Reel < _paramsConfig.ReelCount
                ? iconIndex.Reel 
                : iconIndex.Reel - _paramsConfig.ReelCount;
            
            // The line is used as an index into the slot's engine list, so each line is handled by
            // its own engine rather than by a row inside one engine.
            var engine = _modeEngineAggregationProvider.ReelEngines(slotId)[iconIndex.Line];
            
            this.SetIconForEngine(engine, reel, EmptyIconId);
        }
    }
}
