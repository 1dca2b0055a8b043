/*
 * Runs the opening scatter payout and the chest stage of a regular re-spin, driving icon
 * animations, the footer win amount and the re-spin panels. BeginRsProcessAsync plays the scatter
 * win, then adds each scatter's coins one at a time to the footer and to both chest panels.
 * ProcessAsync handles brown chests before black ones. Each new brown chest absorbs the coin
 * values of all scatters. Each new black chest then absorbs the values of every other brown or
 * black chest and scatter, so it includes what brown chests gathered just before. After each
 * chest, the post-processor may change its value before the panels are updated.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Chest;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.Provider;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.Sound;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRs
{
    public class Slot409RegularRsChestFlowProcessor : ISlot409RsChestFlowProcessor
    {
        private readonly Slot409SoundController _soundController;
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;
        private readonly ISlot409ChestFlowPostProcessor _chestFlowPostProcessor;
        private readonly FooterWinAmountController _winAmountController;
        private readonly Slot409ReSpinsPanelController _reSpinsPanelController;
        private readonly ISlot409StickyIconsProvider _stickyIconsProvider;

        public Slot409RegularRsChestFlowProcessor(
            Slot409SoundController soundController,
            IResponseProvider<Slot409MaasSpinModel> spinModel, 
            ISlot409ChestFlowPostProcessor chestFlowPostProcessor,
            FooterWinAmountController winAmountController,
            Slot409ReSpinsPanelController reSpinsPanelController,
            ISlot409StickyIconsProvider stickyIconsProvider)
        {
            _soundController = soundController;
            _spinModel = spinModel;
            _chestFlowPostProcessor = chestFlowPostProcessor;
            _winAmountController = winAmountController;
            _reSpinsPanelController = reSpinsPanelController;
            _stickyIconsProvider = stickyIconsProvider;
        }
        
        public async Task ProcessAsync(CancellationToken token)
        {
            // Exits early when the spin collected no brown or black chest on the Regular side.
            // White chests are not handled by this flow.
            if (_stickyIconsProvider.GetNewBrownAndBlackChests("Regular").IsNullOrEmpty())
            {
                return;
            }
            
            // Order matters: brown chests must finish accumulating before black chests read their
            // CoinsValue.
            await ProcessBrownChestsAsync(token);
            await ProcessBlackChestsAsync(token);
        }

        private async Task ProcessBlackChestsAsync(CancellationToken token)
        {
            foreach (var blackChest in _stickyIconsProvider.GetNewBlackChests("Regular"))
            {
                await blackChest.WinAsync(token);
                blackChest.Highlight();

                // Fetched again for each black chest, so a black chest handled earlier already
                // carries its accumulated value and is added into later black chests.
                foreach (var icon in _stickyIconsProvider.GetBrownBlackChestsAndScatters("Regular"))
                {
                    // Skips the chest itself so its own value is not added to it.
                    if (icon.IconIndex.Equals(blackChest.IconIndex))
                    {
                        continue;
                    }

                    // Zero-value icons are skipped entirely, so they play no animation.
                    if (icon.CoinsValue == 0)
                    {
                        continue;
                    }

                    // The animation starts before the value update and is awaited after it, so the
                    // chest's number changes while the icon animates.
                    var iconTask = icon.AnimAsync(token);
                    blackChest.SetValue(blackChest.CoinsValue + icon.CoinsValue);
                    await iconTask;
                }

                blackChest.Idle();
                // Post-processing runs before the panels are updated, so any value change it
                // makes, such as a multiplier, is included in the amount sent to
                // UpdatePanelsAsync.
                await _chestFlowPostProcessor.PostProcessAsync(blackChest, token);
                await UpdatePanelsAsync(blackChest.CoinsValue, Slot409ChestType.Black, token);
            }
        }

        private async Task ProcessBrownChestsAsync(CancellationToken token)
        {
            foreach (var brownChest in _stickyIconsProvider.GetNewBrownChests("Regular"))
            {
                await brownChest.WinAsync(token);
                brownChest.Highlight();

                // There is no zero check here, so every scatter animates even when its value is
                // zero.
                foreach (var scatter in _stickyIconsProvider.GetScatters("Regular"))
                {
                    var iconTask = scatter.AnimAsync(token);
                    brownChest.SetValue(brownChest.CoinsValue + scatter.CoinsValue);
                    await iconTask;
                }

                brownChest.Idle();

                await _chestFlowPostProcessor.PostProcessAsync(brownChest, token);
                await UpdatePanelsAsync(brownChest.CoinsValue, Slot409ChestType.Black, token);
            }
        }
        
        public async Task BeginRsProcessAsync(CancellationToken token)
        {
            var scatters = _stickyIconsProvider.GetScatters("Regular");
            _soundController.PlayRsWinSound();
            await Task.WhenAll(scatters.Select(c => c.WinAsync(token))).WithCancellation(token);
            // The win sound stops only after every scatter's win animation has completed.
            _soundController.StopRsWinSound();

            _reSpinsPanelController.Highlight(Slot409ChestType.Black);
            _reSpinsPanelController.Highlight(Slot409ChestType.Brown);
            
            // Running total: both panels show the sum so far, while the footer receives each
            // scatter's value separately. Example: scatters worth 5 and 10 give panel values 5,
            // then 15, and footer updates of 5 and 10.
            var chestWinAmount = 0L;
            foreach (var scatter in scatters)
            {
                var value = (long)scatter.CoinsValue;
                chestWinAmount += value;
                _winAmountController.UpdateAmount(value);
                _reSpinsPanelController.SetValue(Slot409ChestType.Black, chestWinAmount);
                _reSpinsPanelController.SetValue(Slot409ChestType.Brown, chestWinAmount);
                await scatter.AnimAsync(token);
            }
        }

        /// <summary>
        /// Sends the whole chest value to the footer, truncated toward zero by the long cast. It
        /// then adds the value to the chosen panel and waits for that panel's animation.
        /// </summary>
        private Task UpdatePanelsAsync(double coinsValue, Slot409ChestType chestType, CancellationToken token)
        {
            _winAmountController.UpdateAmount((long)coinsValue);
            return UpdatePanelAsync(coinsValue, chestType, token);
        }

        private Task UpdatePanelAsync(double coinsValue, Slot409ChestType chestType, CancellationToken token)
        {
            _reSpinsPanelController.AddValue(chestType, coinsValue);
            return _reSpinsPanelController.AnimAsync(chestType, token);
        }

        private long GetChestReward(Slot409ChestType chestType)
        {
            return _spinModel.Current.ChestRewards?.ChestsReward?
                .FirstOrDefault(i => i.ChestType == chestType)?.Reward ?? 0L;
        }
    }
}
