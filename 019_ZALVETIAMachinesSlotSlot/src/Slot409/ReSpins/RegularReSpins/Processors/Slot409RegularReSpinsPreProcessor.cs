/*
 * Runs before each regular re-spin. It starts the start-spin action through the frame pulse, waits
 * for it, then updates the re-spins counter. The count is read from the current spin response, or
 * from the start-game response when no spin response is current.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using Evtero;
using Slots.Common.Helpers;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularReSpins.Processors
{
    internal class Slot409RegularReSpinsPreProcessor : IReSpinsPreProcessor
    {
        private readonly IFramePulse _framePulse;
        private readonly ISlotActionProvider _startSpinActionProvider;
        private readonly Slot409ReSpinsCounter _spinsCounter;
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;
        private readonly IResponseProvider<Slot409MaasStartGameModel> _startModel;
        /// <summary>
        /// Read on each access, so it follows whichever response is current at that moment.
        /// </summary>
        private int ReSpinsCount => _spinModel.Current?.ReSpinCount ?? _startModel.Current.ReSpinCount;
        public string ReSpinsType { get; }

        public Slot409RegularReSpinsPreProcessor(string reSpinsType, 
            IFramePulse framePulse,
            ISlotActionProvider startSpinActionProvider,
            Slot409ReSpinsCounter spinsCounter,
            IResponseProvider<Slot409MaasSpinModel> spinModel,
            IResponseProvider<Slot409MaasStartGameModel> startModel)
        {
            _framePulse = framePulse;
            _startSpinActionProvider = startSpinActionProvider;
            _spinsCounter = spinsCounter;
            _spinModel = spinModel;
            _startModel = startModel;
            ReSpinsType = reSpinsType;
        }
        
        public async Task ProcessAsync(CancellationToken token)
        {
            // The counter changes only after this await completes; if the await throws, the
            // counter update is skipped.
            await _framePulse.StartActionSafeAsync(_startSpinActionProvider.GetAction(), token).WithCancellation(token);
            
            // Shows one less than the response count, e.g. a ReSpinCount of 3 displays 2.
            _spinsCounter.SetText(ReSpinsCount - 1);
        }
    }
}
