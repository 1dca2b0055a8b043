/*
 * Rebuilds a respin round from the start-game response instead of from spin responses. DoWorkAsync
 * puts the footer into busy respin mode, sends Start, refreshes and cleans the reels, and shows
 * the counter. It also initializes the pot and lion states, and only then switches engine. After
 * that it restores the accumulated win and processes sticky icons. Unlike the begin worker, it
 * shows no popup, waits through no delays and plays no roars.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot290;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Lions;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Pots;
using Slots.Common;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Workers
{
    public class Slot414ReSpinsRecoveryWorker : IWorker
    {
        private readonly ISpinStopFooter _footer;
        private readonly IMultiModeSlotSwitcher _slotSwitcher;
        private readonly IEventAggregator _eventAggregator;
        private readonly IFakeReelsController _fakeReels;
        private readonly IResponseProvider<Slot367MaasStartGameModel> _startGameResponseProvider;
        private readonly ISlot414PotController _potController;
        /// <summary>
        /// Lion processors keyed by IsFreeSpins but looked up with the extended-mode flag; a
        /// processor must exist for that value, and duplicates make ToDictionary throw.
        /// </summary>
        private readonly Dictionary<bool, ISlot414LionsProcessor> _lionsProcessors;
        private readonly Slot414SwitcherConfig _switcherConfig;
        private readonly ISlot367StickyIconProcessor _stickyIconProcessor;
        private readonly Slot367ReSpinCounterController _reSpinCounterController;
        private readonly ISlot414ReSpinReelStateController _reelStateController;
        private readonly IActiveJackpotPanelController _jackpotPanel;

        public Slot414ReSpinsRecoveryWorker(
            ISpinStopFooter footer,
            IMultiModeSlotSwitcher slotSwitcher,
            IEventAggregator eventAggregator,
            IFakeReelsController fakeReels,
            IResponseProvider<Slot367MaasStartGameModel> startGameResponseProvider,
            ISlot414PotController potController,
            Slot414SwitcherConfig switcherConfig,
            ISlot367StickyIconProcessor stickyIconProcessor,
            IList<ISlot414LionsProcessor> lionsProcessors,
            Slot367ReSpinCounterController reSpinCounterController,
            ISlot414ReSpinReelStateController reelStateController,
            IActiveJackpotPanelController jackpotPanel
        )
        {
            _footer = footer;
            _slotSwitcher = slotSwitcher;
            _eventAggregator = eventAggregator;
            _fakeReels = fakeReels;
            _startGameResponseProvider = startGameResponseProvider;
            _potController = potController;
            _switcherConfig = switcherConfig;
            _stickyIconProcessor = stickyIconProcessor;
            _lionsProcessors = lionsProcessors.ToDictionary(x => x.IsFreeSpins);
            _reSpinCounterController = reSpinCounterController;
            _reelStateController = reelStateController;
            _jackpotPanel = jackpotPanel;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            // One flag drives the lion processor, the engine and the jackpot panel. Example:
            // TotalFreeSpinAmount 3 gives true, so the extended respins engine is used and the
            // static panel is enabled; 0 gives false and the regular respins engine.
            var isExtendedMode = _startGameResponseProvider.Current.TotalFreeSpinAmount > 0;
            _footer.ToBusyStop();
            _footer.SetReSpinMode(true);
            // The Start event and the reel resets come before the engine switch here, the reverse
            // of the begin worker's order.
            _eventAggregator.SendMessage<Start>();
            _fakeReels.UpdateFakeReels();
            _reelStateController.CleanReels();
            _reSpinCounterController.Show();
            _reSpinCounterController.SetCounter(_startGameResponseProvider.Current.ReSpinCount);
            // Pot and lion states are initialized before the switch is awaited.
            _potController.InitializeStates();
            _lionsProcessors[isExtendedMode].InitializeStates();
            if (isExtendedMode)
            {
                await _slotSwitcher.SwitchAsync(_switcherConfig.ExtendedReSpinsEngineIndex, token);
                // The static jackpot panel is enabled only in extended mode, after the switch has
                // completed.
                _jackpotPanel.EnableStaticPanel("Custom");
            }
            else
            {
                await _slotSwitcher.SwitchAsync(_switcherConfig.ReSpinsEngineIndex, token);
            }
            
            // The footer shows the win already accumulated in the recovered round.
            _footer.SetWin(_startGameResponseProvider.Current.AccumulatedWin);
            // The second flag is true here, while the stop worker passes false; the call is
            // wrapped with WithCancellation using the same token.
            await _stickyIconProcessor.ProcessStickyIconsAsync(false, true, token).WithCancellation(token);
        }
    }
}
